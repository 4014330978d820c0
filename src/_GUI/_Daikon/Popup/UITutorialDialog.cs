/*
 * Runs a single tutorial popup that can be small, medium or big. ShowDialog picks and places a
 * window, sets its text and button layout, and fits the scrolling label to the text. It then fades
 * in and, when input is restricted, adds its controls to dfInputManager's allowed list. Closing
 * goes through FadeOut, which calls the caller's close delegate with the don't-show flag and then
 * hides. The fade coroutines share the fadingIn and fadingOut flags, so starting one ends the
 * other.
 */
using System;
using UnityEngine;
using _GUI._Daikon.HUD;
using System.Collections;

using _GUI._Daikon.Core;

using _GUI._Daikon.Popup;

namespace _GUI._Daikon.Popup
{
    public class UITutorialDialog : UIElement
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. AddPermanentControls reads it to reach the
        /// current window.
        /// </summary>
        public static UITutorialDialog instance;

        [HideInInspector]
        public DialogType dialogType;

        public dfControl FullScreenBackgroundContainer;
        public dfControl FullScreenBackground;
        /// <summary>
        /// The callback stored by ShowDialog. An uninterrupted FadeOut calls it with the don't-show
        /// flag.
        /// </summary>
        private OnTutorialMessageClose tutorialCloseDelegate;

        public UITutorialWindow Small;
        public UITutorialWindow Medium;
        public UITutorialWindow Big;

        /// <summary>
        /// The window picked by the last ShowDialog. It is null until the first call, which Hide
        /// and AddPermanentControls check for.
        /// </summary>
        private UITutorialWindow currentWindow;

        public dfControl DrawningsParentAbove;
        public dfControl DrawningsParentUnder;

        public dfTextureSprite TextreSprite;

        /// <summary>
        /// Collected once in Awake, inactive children included. SetupTypeLayout re-adjusts them to
        /// the input type each time a dialog is shown.
        /// </summary>
        private UITutorialPadDependant[] padDependantControls;

        /// <summary>
        /// These flags let a fade that has just started end one still in progress: each loop runs
        /// only while its own flag stays true.
        /// </summary>
        private bool fadingIn, fadingOut;

        public event Action onClickDontShow;

        protected override void Awake()
        {
            base.Awake();
            instance = this;
            
            Hide();

            // The dialog starts fully transparent, so FadeIn always ramps up from 0.
            Control.Opacity = 0;
            padDependantControls = gameObject.GetComponentsInChildren<UITutorialPadDependant>(true);
        }

        private void HideWindows()
        {
            Small.Control.Hide();
            Medium.Control.Hide();
            Big.Control.Hide();
        }

        private void OnDestroy()
        {
            instance = null;
        }

        /// <summary>
        /// Keeps a control on screen, treating x as the horizontal centre. Example: with width 200
        /// and x = 50, the left edge 50 - 100 is below 0, so x becomes 100. Vertically, a negative
        /// y becomes height/2, and overflowing the bottom sets y to screen height - height/2.
        /// </summary>
        private void PositionChanged(dfControl control, Vector2 value)
        {
            Vector3 controlRelativePosition = control.RelativePosition;
            // Horisontal alignment
            if (control.RelativePosition.x - control.Width / 2 < 0)
            {
                controlRelativePosition.x = control.Width / 2;
            }
            else if (control.RelativePosition.x + control.Width / 2 > control.GetManager().GetScreenSize().x)
            {
                controlRelativePosition.x = control.GetManager().GetScreenSize().x - control.Width / 2;
            }

            // Vertical alignment
            if (control.RelativePosition.y < 0)
            {
                controlRelativePosition.y = control.Height / 2;
            }
            else if (control.RelativePosition.y + control.Height > control.GetManager().GetScreenSize().y)
            {
                controlRelativePosition.y = control.GetManager().GetScreenSize().y - control.Height / 2;
            }

            // The position is assigned only when the rounded values actually change.
            if (control.RelativePosition.RoundToInt() != controlRelativePosition.RoundToInt())
            {
                control.RelativePosition = controlRelativePosition;
            }
        }

        /// <summary>
        /// The label's height is the default height minus diffFromDefaultPositionY, with a further
        /// 90 taken off when buttons are shown. Example: a default of 300 with TwoButtons and diff
        /// 0 gives 210. The lower scrolling icon is then moved to |default Y| + height, so it
        /// follows the label's bottom.
        /// </summary>
        private void ChangeLabelHeight(UITutorialWindow tutorialWindow, DialogType type, float diffFromDefaultPositionY, DialogSize size)
        {
            if (type == DialogType.NoneButtons)
            {
                tutorialWindow.textMessageScrollingForSmall.Height = tutorialWindow.TextMsgScrollingDefaultSize.y - diffFromDefaultPositionY;
            }
            else
            {
                tutorialWindow.textMessageScrollingForSmall.Height = tutorialWindow.TextMsgScrollingDefaultSize.y - 90 - diffFromDefaultPositionY;
            }

            tutorialWindow.textMessageScrollingForSmall.ScrollingIcons[1].RelativePosition = new Vector3(tutorialWindow.textMessageScrollingForSmall.ScrollingIcons[1].RelativePosition.x, Math.Abs(tutorialWindow.TextMsgScrollingDefaultPositionY) + tutorialWindow.textMessageScrollingForSmall.Height);
        }

        /// <summary>
        /// When the first scrolling icon is visible, the label is narrowed by that icon's width
        /// plus 10.
        /// </summary>
        private void ChangeLabelWidth(UITutorialWindow tutorialWindow)
        {
            if (tutorialWindow.textMessageScrollingForSmall != null)
            {
                if (tutorialWindow.textMessageScrollingForSmall.ScrollingIcons[0].IsVisible)
                {
                    tutorialWindow.textMessageScrollingForSmall.Width = tutorialWindow.TextMsgScrollingDefaultSize.x - tutorialWindow.textMessageScrollingForSmall.ScrollingIcons[0].Size.x - 10;
                }
                else
                {
                    tutorialWindow.textMessageScrollingForSmall.Width = tutorialWindow.TextMsgScrollingDefaultSize.x;
                }
            }
        }

        /// <summary>
        /// NoneButtons hides every button, and OneOkButton shows only OK. Any other type,
        /// TwoButtons included, shows Close and Don't Show.
        /// </summary>
        private void SetupTypeLayout(DialogType type)
        {
            dialogType = type;
            switch (type)
            {
                case DialogType.NoneButtons:
                    currentWindow.closeBtn.Hide();
                    currentWindow.dontShowBtn.Hide();
                    currentWindow.okBtn.Hide();
                    break;
                case DialogType.OneOkButton:
                    currentWindow.closeBtn.Hide();
                    currentWindow.dontShowBtn.Hide();
                    currentWindow.okBtn.Show();
                    break;
                default:
                    currentWindow.closeBtn.Show();
                    currentWindow.dontShowBtn.Show();
                    currentWindow.okBtn.Hide();
                    break;
            }

            foreach (UITutorialPadDependant control in padDependantControls)
            {
                control.AdjustToInputType(InputManager.InputType);
            }
        }

        /// <summary>
        /// Determies instructions window height and position.
        /// Height expands by setting heigh equally on both sides
        /// Position move to top or bottom depends on the window height expanded or not
        /// </summary>
        /// <param name="tutorialWindow"></param>
        /// <param name="size"></param>
        /// <param name="dialogType"></param>
        public void AdjustLabelSizeAndPosition(UITutorialWindow tutorialWindow, DialogSize size, DialogType dialogType = DialogType.NoneButtons)
        {
            // The height is first reset with zero offset, so that the fit check below measures
            // against the full height for this type and not a leftover from an earlier message.
            ChangeLabelHeight(tutorialWindow, dialogType, 0, size);

            // The max with zero is zero only when the content fits in both width and height.
            if (Vector2.Max(tutorialWindow.textMessageScrollingForSmall.ContentSize - tutorialWindow.textMessageScrollingForSmall.Size, Vector2.zero) == Vector2.zero)
            {
                // Text that fits is centred vertically by moving the label down by half the spare
                // space and shrinking it by the same amount. Example: Size.y 210 and ContentSize.y
                // 110 leave 100 spare, so Y = default Y - 50 and, with TwoButtons, the height is
                // 300 - 90 - 50 = 160.
                tutorialWindow.textMessageScrollingForSmall.Position = new Vector3(
                                        tutorialWindow.textMessageScrollingForSmall.Position.x,
                                        tutorialWindow.TextMsgScrollingDefaultPositionY - (tutorialWindow.textMessageScrollingForSmall.Size.y - tutorialWindow.textMessageScrollingForSmall.ContentSize.y) / 2,
                                        tutorialWindow.textMessageScrollingForSmall.Position.z);

                ChangeLabelHeight(tutorialWindow, dialogType,
                    (tutorialWindow.textMessageScrollingForSmall.Size.y - tutorialWindow.textMessageScrollingForSmall.ContentSize.y) / 2, size);
            }
            else
            {
                // Text that overflows keeps the default position and full height, so it scrolls.
                tutorialWindow.textMessageScrollingForSmall.Position = new Vector3(
                                        tutorialWindow.textMessageScrollingForSmall.Position.x,
                                        tutorialWindow.TextMsgScrollingDefaultPositionY,
                                        tutorialWindow.textMessageScrollingForSmall.Position.z);

                ChangeLabelHeight(tutorialWindow, dialogType, 0, size);
            }

            ChangeLabelWidth(tutorialWindow);
            tutorialWindow.textMessageScrollingForSmall.PerformLayout();
        }

        public void ShowDialog(string text, Vector2 position, OnTutorialMessageClose closeDelegate, DialogSize size, DialogType type, bool backgroundColliderActive)
        {
            if (currentWindow != null)
            {
                currentWindow.Control.Hide();
            }

            // Small is centred on position. Medium keeps its x and centres its y on position. Big
            // keeps its designed placement, and position is ignored.
            switch (size)
            {
                case DialogSize.Small:
                    currentWindow = Small;
                    currentWindow.Control.RelativePosition = new Vector3(position.x - currentWindow.Control.Width / 2, position.y - currentWindow.Control.Height / 2);
                    currentWindow.Control.PerformLayout();
                    break;
                case DialogSize.Medium:
                    currentWindow = Medium;
                    currentWindow.Control.RelativePosition = new Vector3(currentWindow.Control.RelativePosition.x, position.y - currentWindow.Control.Height / 2);
                    currentWindow.Control.PerformLayout();
                    break;
                case DialogSize.Big:
                    currentWindow = Big;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("size");
            }

            if (backgroundColliderActive)
            {
                FullScreenBackground.Show();
            }
            else
            {
                FullScreenBackground.Hide();
            }

            // Small and Medium show the text in the scrolling label, which is also the only label
            // resized. Big uses textMessage.
            tutorialCloseDelegate = closeDelegate;
            Show();
            currentWindow.Control.Show();

            if (size == DialogSize.Small || size == DialogSize.Medium)
            {
                currentWindow.textMessageScrollingForSmall.Text = text;
            }
            else
            {
                currentWindow.textMessage.Text = text;
            }
            SetupTypeLayout(type);


            if (size == DialogSize.Small || size == DialogSize.Medium)
            {
                AdjustLabelSizeAndPosition(currentWindow, size, type);
            }

            
            Control.PerformLayout();
            StartCoroutine(FadeIn());

            // The allowed list is extended only when it already has entries. The whole dialog
            // hierarchy is added so its buttons keep receiving input.
            if (dfInputManager.AllowedForEventControls.Count > 0)
            {
                AddAllowedRange(Control.GetComponentsInChildren<dfControl>());
                AddPermanentControls();
            }
        }

        public static void AddAllowedControl(dfControl control)
        {
            dfInputManager.AllowedForEventControls.Add(control);
            AddPermanentControls();
        }

        /// <summary>
        /// AddRange does no duplicate check. Only the permanent controls added afterwards are
        /// checked.
        /// </summary>
        public static void AddAllowedRange(dfControl[] controls)
        {
            dfInputManager.AllowedForEventControls.AddRange(controls);
            AddPermanentControls();
        }

        /// <summary>
        /// Each permanent entry is added only if it is not already in the list, so repeated calls
        /// do not duplicate these anchors. The children of HUDOptions and UIDialog are added
        /// together with their parent controls.
        /// </summary>
        public static void AddPermanentControls()
        {
            // AllowedRange
            if (HUDMiniMap.instance != null && !dfInputManager.AllowedForEventControls.Contains(HUDMiniMap.instance.settingsButton))
            {
                dfInputManager.AllowedForEventControls.Add(HUDMiniMap.instance.settingsButton);
            }

            if (HUDOptions.instance != null && !dfInputManager.AllowedForEventControls.Contains(HUDOptions.instance.Control))
            {
                dfInputManager.AllowedForEventControls.Add(HUDOptions.instance.Control);
                dfInputManager.AllowedForEventControls.AddRange(HUDOptions.instance.GetComponentsInChildren<dfControl>(true));
            }

            if (UIDialog.instance != null && !dfInputManager.AllowedForEventControls.Contains(UIDialog.instance.Control))
            {
                dfInputManager.AllowedForEventControls.Add(UIDialog.instance.Control);
                dfInputManager.AllowedForEventControls.AddRange(UIDialog.instance.GetComponentsInChildren<dfControl>(true));
            }

            if (UITutorialDialog.instance != null && UITutorialDialog.instance.currentWindow != null && !dfInputManager.AllowedForEventControls.Contains(UITutorialDialog.instance.currentWindow.textMessageScrollingForSmall))
            {
                dfInputManager.AllowedForEventControls.Add(UITutorialDialog.instance.currentWindow.textMessageScrollingForSmall);
            }
        }

        /// <summary>
        /// The current window, the dialog and the background are all hidden. Opacity is left as it
        /// is.
        /// </summary>
        public override void Hide()
        {
            if (currentWindow != null)
            {
                currentWindow.Control.Hide();
            }
            base.Hide();
            FullScreenBackground.Hide();
        }


        public void OnCloseClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            StartCoroutine(FadeOut(false));
        }

        /// <summary>
        /// Unlike CloseDontShowByKey, this also raises onClickDontShow right away, without waiting
        /// for the fade to finish.
        /// </summary>
        public void OnCloseDontShow(dfControl control, dfMouseEventArgs mouseEvent)
        {
            StartCoroutine(FadeOut(true));

            if (onClickDontShow != null)
            {
                onClickDontShow();
            }
        }



        /// <summary>
        /// A key press on an OK-only dialog acts like Don't Show. Every other type closes normally.
        /// </summary>
        public virtual void CloseByKey()
        {
            switch (dialogType)
            {
                case DialogType.NoneButtons:
                    OnCloseClick(null, null);
                    break;
                case DialogType.OneOkButton:
                    OnCloseDontShow(null, null);
                    break;
                case DialogType.TwoButtons:
                    OnCloseClick(null, null);
                    break;
                default:
                    OnCloseClick(null, null);
                    break;
            }
        }

        public virtual void CloseDontShowByKey()
        {
            StartCoroutine(FadeOut(true));
        }


        public void Update()
        {

        }

        /// <summary>
        /// Any scene load drops a dialog that is still open.
        /// </summary>
        void OnLevelWasLoaded()
        {
            Hide();
        }

        public void OnButtonDragStart(dfControl source, dfDragEventArgs args)
        {
            // Marks the drag event as used so it does not pass further.
            args.Use();
        }

        IEnumerator FadeIn()
        {
            fadingOut = false;
            fadingIn = true;
            while (Control.Opacity < 1 && fadingIn)
            {
                // Starting from 0, 15 steps of 0.0666 reach only 0.999, so a full fade takes 16
                // frames. The background container changes by the same amount.
                Control.Opacity += 0.0666f;
                FullScreenBackgroundContainer.Opacity += 0.0666f;
                Control.PerformLayout();
                FullScreenBackgroundContainer.PerformLayout();
                yield return null;
            }
            // onFadeIn fires even when a FadeOut cut this loop short.
            if (onFadeIn != null)
            {
                onFadeIn(this);
            }
        }


        IEnumerator FadeOut(bool dontShow)
        {
            fadingOut = true;
            fadingIn = false;

            while (Control.Opacity > 0 && fadingOut)
            {
                Control.Opacity -= 0.0666f;
                FullScreenBackgroundContainer.Opacity -= 0.0666f;
                Control.PerformLayout();
                FullScreenBackgroundContainer.PerformLayout();
                yield return null;
            }

            // The delegate and Hide run only if no FadeIn took over during the loop. A fade-out
            // that gets interrupted leaves the dialog open.
            if (fadingOut)
            {
                fadingOut = false;
                if (tutorialCloseDelegate != null)
                {
                    tutorialCloseDelegate(dontShow);
                }
                Hide();
            }
        }

        public void SetVisibleFullScreenTexSprite(bool enabled)
        {
            TextreSprite.IsVisible = enabled;
        }

        /// <summary>
        /// True for the button-less and OK-only types.
        /// </summary>
        public bool IsDisposable()
        {
            return dialogType == DialogType.NoneButtons || dialogType == DialogType.OneOkButton;
        }
        /// <summary>
        /// Static, so subscribers hear about every dialog instance.
        /// </summary>
        public static event Action<UITutorialDialog> onFadeIn;

    }
}
