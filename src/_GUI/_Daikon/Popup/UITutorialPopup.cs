/*
 * Single shared front end for the tutorial dialog. It hides any dialog already showing, can start
 * a timer that closes the dialog, converts a proportional screen position into the dialog's
 * coordinates, and forwards text, size, type and close callback to UITutorialDialog. Awake records
 * the instance, reads the screen size once, registers console commands that show sample popups,
 * and hides the element. Because the screen size is read only in Awake, the position math keeps
 * using that first size.
 */
namespace _GUI._Daikon.Popup
{
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;


    using Assets._Manager;

    using _GUI._Daikon.Core;
    using Assets._Debug;

    public class UITutorialPopup : UIElement
    {
        private const string TestText = "Lorem ipsum dolor sit amet enim. Etiam ullamcorper. Suspendisse a pellentesque dui, non felis. Maecenas malesuada elit lectus felis, malesuada ultricies. Curabitur et ligula. Ut molestie a, ultricies porta urna.";

        public static UITutorialPopup instance = null;

        public Vector2 offset = Vector2.zero;

        private Vector2 screenSize;
        public UITutorialDialog Dialog;

        private float currentPopupSizeMultipler;

        public GameObject TutorialStepsPrefab;

        #region MonoBehaviour

        protected override void Awake()
        {
            instance = this;
            base.Awake();

            DebugConsole.RegisterCommand("testtutorial", TestTutorial);
            DebugConsole.RegisterCommand("testtutorialtime", TestTutorialTime);
            DebugConsole.RegisterCommand("tut0", TestTutorial0);
            DebugConsole.RegisterCommand("tut1", TestTutorial1);
            DebugConsole.RegisterCommand("tut2", TestTutorial2);

            screenSize = Control.GetManager().GetScreenSize();
            Hide();
        }

        static object TestTutorial(string[] strings)
        {
            // Remove(0) strips every character of the first element. With more words, the joined
            // text therefore starts with a space; with a single element, the sample text is used
            // instead.
            strings[0] = strings[0].Remove(0);
            instance.ShowPopupProportional(strings.Length != 1 ? (string.Join(" ", strings)) : TestText, DialogSize.Small, (a) => { Debug.Log("dont show = " + a); }, DialogType.OneOkButton);
            return "invoked";
        }

        static object TestTutorial0(string[] strings)
        {
            strings[0] = strings[0].Remove(0);
            instance.ShowPopupProportional(strings.Length != 1 ? (string.Join(" ", strings)) : TestText, new Vector2(0.1f, 0.7f), DialogSize.Small, (a) => { Debug.Log("dont show = " + a); }, DialogType.OneOkButton, 0, false);
            return "invoked";
        }

        static object TestTutorial1(string[] strings)
        {
            strings[0] = strings[0].Remove(0);
            instance.ShowPopupProportional(strings.Length != 1 ? (string.Join(" ", strings)) : TestText, DialogSize.Medium, (a) => { Debug.Log("dont show = " + a); }, DialogType.OneOkButton);
            return "invoked";
        }

        static object TestTutorial2(string[] strings)
        {
            strings[0] = strings[0].Remove(0);
            instance.ShowPopupProportional(strings.Length != 1 ? (string.Join(" ", strings)) : TestText, DialogSize.Big, (a) => { Debug.Log("dont show = " + a); }, DialogType.OneOkButton);
            return "invoked";
        }

        static object TestTutorialTime(string[] strings)
        {
            // Unlike the other test commands, this one keeps the first element as part of the text
            // and passes 3, so the dialog closes by itself after about three seconds.
            instance.ShowPopupProportional(strings.Length != 1 ? (string.Join(" ", strings)) : TestText, DialogSize.Small, (a) => { Debug.Log("closed by time, dont show = " + a); }, DialogType.BothButtons, 3);
            return "invoked";
        }

        public void ShowPopupProportional(string text, DialogSize size, OnTutorialMessageClose closeDelegate, DialogType dialogType, float time = 0, bool backgroundColliderActive = true)
        {
            // The default position is the screen centre.
            var position = new Vector2(0.5f, 0.5f);
            ShowPopupProportional(text, position, size, closeDelegate, dialogType, time, backgroundColliderActive);
        }

        public void ShowPopupProportional(string text, Vector2 position, DialogSize size, OnTutorialMessageClose closeDelegate, DialogType dialogType, float time = 0, bool backgroundColliderActive = true)
        {
            // Only one dialog shows at a time: a visible one is closed through CloseByKey before
            // the new one opens.
            if (Dialog.IsVisible)
            {
                HidePopup();
            }

            // A timer is not stopped when another popup replaces the dialog or when HidePopup
            // runs. Each timer calls CloseDontShowByKey when it expires, even on a later dialog.
            if (time > 0)
            {
                StartCoroutine(CountTimeToClose(time));
            }

            // Example: with a cached size of 1920 by 1080, (0.1, 0.7) becomes (192, 756). Values
            // outside 0 to 1 are clamped, so (1.5, -2) becomes (1920, 0).
            position.x = Mathf.Clamp01(position.x) * screenSize.x;
            position.y = Mathf.Clamp01(position.y) * screenSize.y;
            Dialog.ShowDialog(text, position, closeDelegate, size, dialogType, backgroundColliderActive);
        }

        private IEnumerator CountTimeToClose(float time)
        {
            // Because the loop runs while time is at least 0, the close happens on the first frame
            // after the remaining time drops below zero. For 3 seconds at 60 frames per second
            // that is about 181 frames.
            while (time >= 0)
            {
                time -= Time.deltaTime;
                yield return null;
            }
            Dialog.CloseDontShowByKey();
        }

        public void HidePopup()
        {
            // Closing here uses CloseByKey, while the timer uses CloseDontShowByKey and HideOnBack
            // calls Dialog.Hide directly.
            Dialog.CloseByKey();
        }

        public void HideOnBack()
        {
            Dialog.Hide();
        }

        private void OnDestroy()
        {
            instance = null;
        }

        #endregion

        public static void ClearTutorialReference()
        {
        }
    }
}
