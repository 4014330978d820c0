/*
 * Keeps the logo in step with its size: Start subscribes to the logo control's SizeChanged event
 * and runs ApplyAspectRatioChanges once, and every later size change runs it again.
 */
using UnityEngine;
using _GUI._Daikon.Core;

namespace Assets._GUI._Daikon.Menu
{
    public class UIMenuLogoResizer : MonoBehaviour
    {
        public dfControl Logo;

        Vector3 wideScreenScale = new Vector3(0.75f, 0.75f, 0.75f);
        Vector3 normalScale = new Vector3(1, 1, 1);

        public void Start()
        {
            Logo.SizeChanged += OnSizeChanged;
            ApplyAspectRatioChanges();
        }

        private void OnSizeChanged(dfControl control, Vector2 value)
        {
            ApplyAspectRatioChanges();
        }

        private void ApplyAspectRatioChanges()
        {
        }
    }
}
