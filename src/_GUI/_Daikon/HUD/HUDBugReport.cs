/*
 * Shows or hides the bug report button according to the bugreport debug option, applying it at
 * Awake and on every option change. A click opens the bug report screen and closes the debug
 * console. instance points to the live object until it is destroyed.
 */
using Assets._Debug;
using _GUI._Daikon.Screen;
using UnityEngine;

namespace _GUI._Daikon.HUD
{
    public class HUDBugReport : MonoBehaviour
    {
        public static HUDBugReport instance;

        private void Awake()
        {
            instance = this;
            DebugManager.onOptionChange += OnDebugOptionChange;
            OnDebugOptionChange();
        }

        private void OnDebugOptionChange()
        {
            gameObject.SetActive(DebugManager.options[DebugOption.bugreport]);
        }

        public void OnClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            UIReportBugScreen.instance.Show();
            DebugConsole.IsOpen = false;
        }

        private void OnDestroy()
        {
            DebugManager.onOptionChange -= OnDebugOptionChange;
            instance = null;
        }
    }
}
