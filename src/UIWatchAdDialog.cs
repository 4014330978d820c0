/*
 * Drives a dialog that offers a rewarded ad. Show resets it to the before-watch buttons and
 * focuses the watch button, and WatchAd starts the ad with ShowAdCallback as its result handler.
 * That callback switches to the after-watch buttons and shows either the reward panel or the
 * failed panel. Only a finished ad requests bonus reagents from the server, and
 * AddBonusReagentsCallback logs the reply. Hide moves focus to the summary screen's exit button
 * when that screen exists.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using _GUI._Daikon.Core;

public class UIWatchAdDialog : UIElement {

	public static UIWatchAdDialog instance;

	public dfControl AdButton;
	public dfControl RewardControl;
	public dfControl FailedControl;
	public dfControl BeforeWatchButtons;
	public dfControl AfterWatchButtons;
	public dfButton WatchButton;
	public dfButton CloseButton;
	public dfButton DismissButton;

	public dfControl ToogleAds;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	public void WatchAd()
	{
		AdManager.instance.ShowAd(ShowAdCallback);
	}

	public void ShowAdCallback(ShowResult result)
	{
		Debug.Log("Watching ad status: " + result);
		switch (result)
		{
			// Every result other than Finished, including Skipped, takes the failure path. Both
			// paths focus the close button after a two-second delay.
			case ShowResult.Finished:
				AdButton.Hide();
				RewardControl.Show();
				BeforeWatchButtons.Hide();
				AfterWatchButtons.Show();
				StartCoroutine(DelayedFocusCloseButton(2));
				ServiceManager.instance.AddBonusReagents(BonusType.Ad, AddBonusReagentsCallback);
				break;
			default:
				AdButton.Hide();
				FailedControl.Show();
				BeforeWatchButtons.Hide();
				AfterWatchButtons.Show();
				StartCoroutine(DelayedFocusCloseButton(2));
				break;
		}
	}

	private IEnumerator DelayedFocusCloseButton(int sec)
	{
		yield return new WaitForSeconds(sec);
		CloseButton.Focus();
	}

	public void ForceHide()
	{
		AdButton.Hide();
		BeforeWatchButtons.Hide();
		AfterWatchButtons.Show();
	}

	public override void Show()
	{
		base.Show();
		BeforeWatchButtons.Show();
		AfterWatchButtons.Hide();
		// Focus waits until the end of the frame, after the buttons shown here have been made
		// visible.
		StartCoroutine(DelayedFocusWatchButton());
	}

	private IEnumerator DelayedFocusWatchButton()
	{
		yield return new WaitForEndOfFrame();
		FocusWatchButton();
	}

	public void FocusWatchButton()
	{
		WatchButton.Focus();
	}

	public void Update()
	{
		if (Control == null || !Control.IsVisible)
			return;

		// While the dialog is visible, the pad Y button clicks ToogleAds.
		if (InputManager.InputType == InputType.Pad && InputManager.instance.padController.isPressed(PadController.ControllerButtons.BUTY))
			ToogleAds.DoClick();
	}

    public bool ShowPopup()
    {
        // Returns whether the dialog was shown; nothing is shown when no ad is ready.
        if (AdManager.instance.IsAdReady)
        {
            Show();
            return true;
        }
        return false;
    }

    public void AddBonusReagentsCallback(object obj, Galmetec.ServerEngine.Client.Threading.AsyncTask task)
    {
        // A null result is logged as an error. Otherwise the result is cast to bool and only
        // logged, so this callback changes no UI.
        if (obj == null)
        {
            Debug.LogError("Unable to get bonus reagents!");
            return;
        }

        var success = (bool)obj;

        if (success)
            Debug.Log("Got bonus reagents: " + 5);
        else
            Debug.Log("Can't get bonus again!");
    }

	public override void Hide()
	{
		base.Hide();
		WatchButton.Unfocus();
		DismissButton.Unfocus();
		CloseButton.Unfocus();
		if (Assets._GUI._Daikon.Menu.Summary.UISummary.instance != null)
			Assets._GUI._Daikon.Menu.Summary.UISummary.instance.exitButton.Focus();
	}
}
