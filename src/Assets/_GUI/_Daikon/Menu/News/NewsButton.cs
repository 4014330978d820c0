/*
 * Sets a news button's label text and sprite texture in one call.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.News
{
    public class NewsButton : MonoBehaviour
    {
        public dfLabel NewsButtonName;
        public dfTextureSprite ButtonSprite;

        public void Setup(Texture btnTexture, string buttonText)
        {
            NewsButtonName.Text = buttonText;
            ButtonSprite.Texture = btnTexture;
            // Resets local scale to one on every setup.
            transform.localScale = new Vector3(1, 1, 1);
        }
    }
}
