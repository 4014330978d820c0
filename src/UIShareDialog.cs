/*
 * Dialog that shows a screenshot with a text box and shares it, together with the typed text,
 * through SocialManager. At Start it moves itself under the DailyRewardParent and hides. If that
 * parent is missing, Start returns early and skips base.Start and the event subscriptions. When
 * the game state changes to LoadingGame, it destroys itself, clears the static instance and
 * unsubscribes. Update keeps the share button enabled only while the text box holds text.
 */
using System.Collections;
using _GUI._Daikon.Core;
using UnityEngine;

public class UIShareDialog : UIElement
{
	public static UIShareDialog instance;
	public dfTextbox Textbox;
	public dfControl Buttons;
	public dfButton ShareButton;
	public dfButton DismissButton;
	public dfTextureSprite ScreenshotSprite;

	private Transform dailyParent;
	byte[] textureBytes;

	SharingPlatform sharingPlatform;
	SharingSubject sharingSubject;


	protected override void Awake()
	{
		base.Awake();
		// The static reference is set in Awake and cleared when the game starts loading.
		instance = this;
	}

	protected override void Start()
	{

		ConnectToCommonSkin();
		Hide();
		var dReward = FindObjectOfType<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardParent>();
		// Returning here also skips base.Start and both subscriptions.
		if (dReward == null) return;

		UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow += OnMiniFriendsShow;

		base.Start();
		GameStateManager.instance.onStateChange += instance_onStateChange;

	}

	void instance_onStateChange(GameStateType before, GameStateType after)
	{
		if (after == GameStateType.LoadingGame)
		{
			Destroy(gameObject);
			instance = null;
			UIMiniFriendsMenu.instance.OnMiniFriendsMenuShow -= OnMiniFriendsShow;
			GameStateManager.instance.onStateChange -= instance_onStateChange;
		}
	}

	void OnMiniFriendsShow()
	{
		Hide();
	}

	public void ForceHide()
	{
		Buttons.Hide();
	}


	public override void Show()
	{
		base.Show();
		Buttons.Show();
		// Focusing is deferred to the end of the frame in which the dialog was shown.
		StartCoroutine(DelayedFocusShareButton());
	}

	IEnumerator DelayedFocusShareButton()
	{
		yield return new WaitForEndOfFrame();
		FocusShareButton();
	}

	public void FocusShareButton()
	{
		ShareButton.Focus();
	}

	public bool ShowPopup(SharingPlatform platform, SharingSubject subject, ref byte[] bytes, Texture2D texture)
	{
		sharingPlatform = platform;
		sharingSubject = subject;
		textureBytes = bytes;
		// Hide destroys this texture, so each call to ShowPopup must pass a fresh one.
		ScreenshotSprite.Texture = texture;
		Textbox.Text = string.Empty;
		Show();
		return true;
	}

	public void Share()
	{
		PersistentSingleton<SocialManager>.instance.ShareScreenshot(sharingPlatform, sharingSubject, Textbox.Text);
		Hide();
	}

	public override void Hide()
	{
		base.Hide();
		// Runs on every hide, including the one in Start and the one after Share.
		DestroyObject(ScreenshotSprite.Texture);
		ShareButton.Unfocus();
		DismissButton.Unfocus();
	}

	void ConnectToCommonSkin()
	{
		var rewardParent = FindObjectOfType<Assets._GUI._Daikon.Menu.DailyReward.DailyRewardParent>();
		if (rewardParent == null) return;
		dailyParent = rewardParent.transform;
		this.gameObject.transform.parent = dailyParent;
		// Sets the dialog at the parent's origin.
		this.GetComponent<dfControl>().RelativePosition = Vector2.zero;
	}

	private void Update()
	{
		// Both branches check the current state, so Enable or Disable is called only when it would
		// change something.
		if (Textbox.Text.IsEmptyOrNull() && ShareButton.IsEnabled)
		{
			ShareButton.Disable();
		}
		else if (!Textbox.Text.IsEmptyOrNull() && !ShareButton.IsEnabled)
		{
			ShareButton.Enable();
		}

	}
}
