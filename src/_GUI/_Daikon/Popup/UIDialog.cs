/*
 * Drives one shared popup dialog with a message, up to three buttons and an optional loading
 * preloader. Awake stores the component in the static instance, hides it, and routes all three
 * buttons to one click handler. Show sets the text, clears the previous callbacks, hides every
 * button, and then, depending on DialogType, shows either the center button or the left/right
 * pair, with callbacks taken from the array passed in. A click hides the dialog first (restoring
 * focus, z-order and the background, and calling the hide handler) and then runs the clicked
 * button's callback.
 */
using System;
using Assets._Inventory.New;
using Assets._Manager;
using UnityEngine;

namespace _GUI._Daikon.Popup
{
	public class UIDialog : _Daikon.Core.UIElement
	{
		/// <summary>
		/// Selects the button layout in Show. NONE matches no case and shows no button, and LOADING
		/// shows only the preloader.
		/// </summary>
		public enum DialogType
		{
			NONE,
			OK,
			CANCEL_OK,
			QUIT,
			CANCEL_RETRY,
			OK_RETRY,
			CLOSE_OK,
			LOADING,
			RETRY,
			RETRY_OFFLINE,
			CHANGE_MODE_OR_SEARCH,
			YES_NO,
			PURCHASE,
			OK_SHOP,
            RECONNECT,
			OPEN_UPDATE_PLAY_GAMES,
		}

		public delegate void OnButtonClick();
		public delegate void OnDialogHide();

		/// <summary>
		/// Set in Awake and cleared in OnDestroy; the last dialog to awaken replaces any earlier
		/// one.
		/// </summary>
		public static UIDialog instance;
		public DialogType currentType;

		// ReSharper disable InconsistentNaming
		public dfButton buttonLeft;
		public dfButton buttonCenter;
		public dfButton buttonRight;
		public dfLabel textMessage;
		public GameObject preloader;
		public dfControl FullScreenBackground;

		/// <summary>
		/// Pad navigation components on the buttons, rewired in PrepareLeftRightButtons so the two
		/// side buttons point at each other.
		/// </summary>
		private ControlNavigation leftControlNavigation;
		private ControlNavigation centerControlNavigation;
		private ControlNavigation rightControlNavigation;

		/// <summary>
		/// Replaced on every Show; a Show without a hide handler sets it to null.
		/// </summary>
		private OnDialogHide onDialogHide;
		private OnButtonClick currentButtonLeftDelegate;
		private OnButtonClick currentButtonCenterDelegate;
		private OnButtonClick currentButtonRightDelegate;

		/// <summary>
		/// True while Show has raised the dialog's z-order; Hide uses it to restore initialZOrder.
		/// </summary>
		private bool DoNotOverlap;
		private dfControl _lastFocusedControl;
		private int initialZOrder;

		protected override void Awake()
		{
			base.Awake();
			instance = this;

			Hide();

			leftControlNavigation = buttonLeft.GetComponent<ControlNavigation>();
			centerControlNavigation = buttonCenter.GetComponent<ControlNavigation>();
			rightControlNavigation = buttonRight.GetComponent<ControlNavigation>();

			buttonLeft.Click += buttonsDelegate;
			buttonCenter.Click += buttonsDelegate;
			buttonRight.Click += buttonsDelegate;
			initialZOrder = Control.ZOrder;
		}

		private void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Runs on every Show, so a callback from an earlier dialog cannot fire from the new
		/// dialog's buttons.
		/// </summary>
		private void ClearButtonDelegates()
		{
			currentButtonLeftDelegate = null;
			currentButtonCenterDelegate = null;
			currentButtonRightDelegate = null;
		}

		public void Show(string text, DialogType type = DialogType.OK, bool displayFullScreenBackground = false)
		{
			Show(text, type, null, null, displayFullScreenBackground);
		}

		public void Show(string text, DialogType type, OnButtonClick[] buttonDelegates, bool displayFullScreenBackground = false)
		{
			Show(text, type, buttonDelegates, null, displayFullScreenBackground);
		}

		/// <summary>
		/// With doNotOverlap, ZOrder becomes the last child index of the GUI manager, and Hide puts
		/// back the order saved in Awake. For button layouts, buttonDelegates[0] is the center
		/// button, or the left button of a pair, and [1] is the right button. A pair needs both
		/// entries. A null array shows the buttons with no callbacks.
		/// </summary>
		public void Show(string text, DialogType type, OnButtonClick[] buttonDelegates, OnDialogHide hideHandler, bool displayFullScreenBackground = false, bool doNotOverlap = false)
		{
			if (doNotOverlap)
			{
				Debug.LogWarning("You can't overlap current dialog");
				Control.ZOrder = Control.GUIManager.transform.childCount - 1;
				Control.Invalidate();
			}
			DoNotOverlap = doNotOverlap;

			textMessage.Text = text;
			textMessage.Show();

			onDialogHide = hideHandler;
			currentType = type;

			ClearButtonDelegates();
			base.Show();

			if (displayFullScreenBackground)
			{
				FullScreenBackground.Show();
			}

			if (preloader != null)
			{
				preloader.SetActive(false);
			}

			HideButtons();

			// Captured after base.Show, and handed back to the GUI manager in Hide.
			_lastFocusedControl = dfGUIManager.GetFocusedControl();

			switch (type)
			{
				case DialogType.OK:
					PrepareMiddleButton(buttonDelegates, LocalizationKey.POPUP_BUTTON_OK);
					break;

				case DialogType.QUIT:
					PrepareMiddleButton(buttonDelegates, LocalizationKey.POPUP_BUTTON_QUIT);
					break;

				case DialogType.RETRY:
					PrepareMiddleButton(buttonDelegates, LocalizationKey.POPUP_BUTTON_RETRY);
					break;

				case DialogType.CANCEL_RETRY:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_CANCEL, LocalizationKey.POPUP_BUTTON_RETRY, false);
					break;

				case DialogType.CLOSE_OK:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_CLOSE, LocalizationKey.POPUP_BUTTON_OK, false);
					break;

				case DialogType.CANCEL_OK:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_CANCEL, LocalizationKey.POPUP_BUTTON_OK, false);
					break;

				case DialogType.OK_RETRY:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_OK, LocalizationKey.POPUP_BUTTON_RETRY, false);
					break;

				case DialogType.CHANGE_MODE_OR_SEARCH:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_CHANGE_MODE, LocalizationKey.POPUP_BUTTON_KEEP_SEARCHING, false);
					break;

				case DialogType.YES_NO:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_YES, LocalizationKey.POPUP_BUTTON_NO, false);
					break;

				case DialogType.PURCHASE:
					// Left is "No" and right is "Yes", and only this layout turns the right button
					// green.
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_NO, LocalizationKey.POPUP_BUTTON_YES, true);
					break;

				case DialogType.OK_SHOP:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_OK, LocalizationKey.POPUP_BUTTON_SHOP, false);
					break;

				case DialogType.RETRY_OFFLINE:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_RETRY, LocalizationKey.POPUP_BUTTON_OFFLINE, false);
					break;

                case DialogType.RECONNECT:
                    PrepareMiddleButton(buttonDelegates, LocalizationKey.POPUP_BUTTON_RECONNECT);
                    break;

				case DialogType.LOADING:
					// No button is shown, so this dialog closes only when something calls Hide.
					preloader.SetActive(true);
					break;

				case DialogType.OPEN_UPDATE_PLAY_GAMES:
					PrepareLeftRightButtons(buttonDelegates, LocalizationKey.POPUP_BUTTON_OK, LocalizationKey.POPUP_BUTTON_UPDATE_PLAY_GAMES, false);
					break;
			}
		}

		/// <summary>
		/// Swaps "red" and "green" in the right button's sprite names, so the color left by an
		/// earlier call is always reset.
		/// </summary>
		private void PrepareLeftRightButtons(OnButtonClick[] buttonDelegates, LocalizationKey left, LocalizationKey right, bool green = false)
		{
			buttonLeft.Text = LanguageManager.GetLocalizedString(left);
			buttonRight.Text = LanguageManager.GetLocalizedString(right);

			if (green)
			{
				buttonRight.BackgroundSprite = buttonRight.BackgroundSprite.Replace("red", "green");
				buttonRight.FocusSprite = buttonRight.FocusSprite.Replace("red", "green");
			}
			else
			{
				buttonRight.BackgroundSprite = buttonRight.BackgroundSprite.Replace("green", "red");
				buttonRight.FocusSprite = buttonRight.FocusSprite.Replace("green", "red");	
			}

			buttonRight.IsVisible = buttonLeft.IsVisible = true;

			if (buttonDelegates != null)
			{
				currentButtonLeftDelegate = buttonDelegates[0];
				currentButtonRightDelegate = buttonDelegates[1];
			}

			// Left and right input both move to the other button, so pad navigation wraps between
			// the two.
			leftControlNavigation.SelectOnLeft = leftControlNavigation.SelectOnRight = buttonRight;
			rightControlNavigation.SelectOnLeft = rightControlNavigation.SelectOnRight = buttonLeft;

			if (InputManager.InputType == InputType.Pad)
			{
				StartCoroutine(FocusButton(buttonRight));
			}
		}

		private void PrepareMiddleButton(OnButtonClick[] buttonDelegates, LocalizationKey middle)
		{
			if (buttonDelegates != null)
			{
				currentButtonCenterDelegate = buttonDelegates[0];
			}

			buttonCenter.Text = LanguageManager.GetLocalizedString(middle);
            buttonCenter.IsVisible = true;

			if (InputManager.InputType == InputType.Pad)
			{
				StartCoroutine(FocusButton(buttonCenter));
			}
		}

		/// <summary>
		/// Focuses the button at the end of the current frame instead of at once.
		/// </summary>
		private System.Collections.IEnumerator FocusButton(dfControl button)
		{
			yield return new WaitForEndOfFrame();
			button.Focus();
		}

		private void HideButtons()
		{
			buttonLeft.IsVisible = false;
			buttonCenter.IsVisible = false;
			buttonRight.IsVisible = false;
		}

		/// <summary>
		/// Also runs from Awake before anything is shown, which is why the focus and background
		/// references are null-checked. The hide handler runs on every Hide, including one caused
		/// by a button click.
		/// </summary>
		public override void Hide()
		{
			if (_lastFocusedControl != null)
			{
				dfGUIManager.SetFocus(_lastFocusedControl);
			}

			if (DoNotOverlap)
			{
				Control.ZOrder = initialZOrder;
				DoNotOverlap = false;
			}
			base.Hide();

			if (FullScreenBackground != null)
			{
				FullScreenBackground.Hide();
			}

			if (onDialogHide != null)
			{
				onDialogHide();
			}
		}

		/// <summary>
		/// args.Used stops a click event that has already been handled from firing twice. Hide runs
		/// before the callback, so a callback can open a new dialog with Show without it being
		/// closed at once. If the hide handler itself calls Show, the button callbacks are cleared
		/// and the clicked one does not run.
		/// </summary>
		private void buttonsDelegate(dfControl control, dfMouseEventArgs args)
		{
			if(args.Used)
			{
				return;
			}

			args.Use();

			Hide();

			if (control.Equals(buttonCenter) && currentButtonCenterDelegate != null)
			{
				currentButtonCenterDelegate();
			}

			if(control.Equals(buttonLeft) && currentButtonLeftDelegate != null)
			{
				currentButtonLeftDelegate();
			}

			if(control.Equals(buttonRight) && currentButtonRightDelegate != null)
			{
				currentButtonRightDelegate();
			}
		}

		/// <summary>
		/// True for the eight layouts listed. It is false for NONE, LOADING, QUIT, RETRY,
		/// RETRY_OFFLINE, CHANGE_MODE_OR_SEARCH, RECONNECT and OPEN_UPDATE_PLAY_GAMES.
		/// </summary>
		public bool IsDisposable()
		{
			return currentType == DialogType.CANCEL_OK ||
			       currentType == DialogType.CANCEL_RETRY ||
			       currentType == DialogType.CLOSE_OK ||
			       currentType == DialogType.YES_NO ||
			       currentType == DialogType.OK ||
			       currentType == DialogType.OK_RETRY ||
			       currentType == DialogType.OK_SHOP ||
			       currentType == DialogType.PURCHASE;
		}
	}
}
