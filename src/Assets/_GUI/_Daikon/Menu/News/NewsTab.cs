/*
 * Fills a news tab with an image, title and description, and keeps the tab's URL for later. A
 * click shows a go-to-webpage popup whose two callbacks both hide it. Going also opens the URL,
 * and both callbacks briefly block further clicks through a shared flag.
 */
using UnityEngine;
using System.Collections;
using _GUI._Daikon.Popup;

namespace Assets._GUI._Daikon.Menu.News
{
    public class NewsTab : MonoBehaviour
    {
        public dfTextureSprite Sprite;
        public dfLabel NewsTitle;
        public dfLabel NewsDescription;

        private string URL;

        public void Setup(Texture texture, string newsTitle, string newsDescription, string URL)
        {
            Sprite.Texture = texture;
            NewsTitle.Text = newsTitle;
            NewsDescription.Text = newsDescription;
            transform.localScale = new Vector3(1, 1, 1);
            this.URL = URL;
        }

        // ******** EVENT ******** //
        /// <summary>
        /// Asks for confirmation before opening the news web page
        /// </summary>
        public void OnNewsClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            // Clicks that arrive before Delay has waited one frame after a popup choice are
            // ignored.
            if (hidedPopup == true)
                return;
            UIDialog.OnButtonClick[] buttonFP = new UIDialog.OnButtonClick[2] { OnGo, OnCancel };
            UIPopup.instance.Show(UIPopup.PopupType.GO_TO_WEBPAGE, buttonFP, false, false);
        }
        
        void OnGo()
        {
            UIPopup.instance.Hide();
            Application.OpenURL(URL);
            hidedPopup = true;
            StartCoroutine(Delay());
        }

        void OnCancel()
        {
            UIPopup.instance.Hide();
            hidedPopup = true;
            StartCoroutine(Delay());
        }

        /// <summary>
        /// The flag is static, so one tab's choice blocks clicks on every NewsTab until the next
        /// frame.
        /// </summary>
        static bool hidedPopup = false;
        IEnumerator Delay()
        {
            yield return null;
            hidedPopup = false;
        }
    }
}
