using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using _GUI._Daikon.Popup;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that reach outside services the stand-ins refuse: the friends' chat server, whose
/// library's licence check refuses every key, and the social networks, where no one can sign in.
/// The tests show how the game takes each refusal in the start program's main scene.
/// </summary>
public class SocialJobTests : IDisposable
{
    public SocialJobTests()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0.1f;
        GuiScene.MainScene();
    }

    public void Dispose()
    {
        PlayerLoop.Reset();
        PlayerLoop.fixedStep = 0;
        PlayerAccount.Logout();
        PlayerPrefs.DeleteKey(PrefsKeys.PlayerName);
        ServiceManager.User = null;
        if (Assets._Network.MatchmakingWithFriends.Instance != null)
            Assets._Network.MatchmakingWithFriends.Instance.Dispose();
    }

    // The console's chat starts the friends' client of a logged-in player. The chat
    // library refuses its licence, so the client never connects: it reports the disconnection
    // (the friends menus mark every friend offline) and tries again, and an invitation is
    // answered with NotConnected.
    [Fact]
    public void FriendsClientRefusedByTheChatLicenceStaysOfflineAndRefusesInvites()
    {
        ServiceManager.User = new User { UserId = 7 };
        PlayerAccount.PlayerName = "me";
        PlayerAccount.Login();

        Assert.Equal("jabber on", DebugConsole.Execute("chat"));
        XmppClient friends = PersistentSingleton<XmppClient>.instance;
        FieldInfo library = typeof(XmppClient).GetField("xmppClient", BindingFlags.NonPublic | BindingFlags.Instance);
        int disconnections = 0;
        object refused = null;
        friends.OnDisconnect += () =>
        {
            disconnections++;
            refused = library.GetValue(friends);
        };
        GuiScene.RunUntil(() => disconnections == 1);
        // The next attempt is on its way: its thread makes a new library client, which opens a
        // second later. Once it is made, closing the friends' client at the end closes it too.
        Assert.True(SpinWait.SpinUntil(() => library.GetValue(friends) != refused, 5000));

        Assert.False(friends.IsConnected);
        Assert.Equal(XmppClient.ErrorCode.NotConnected, friends.Invite("friend"));
        Assert.Empty(friends.Contacts);
    }

    // The popups of the friends' jobs: removing a friend asks Yes or No, and retrieving the data
    // can be cancelled; the button pressed answers and closes the popup.
    [Fact]
    public void RemoveFriendAndRetrievingDataPopupsAnswerWithTheirButtons()
    {
        UIPopup popup = GuiScene.Popup();
        PlayerLoop.RunFrame();
        var answers = new List<string>();

        popup.Show(UIPopup.PopupType.DO_YOU_WANT_TO_REMOVE_FRIEND, new UIDialog.OnButtonClick[] { () => answers.Add("yes"), () => answers.Add("no") });
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_DO_YOU_WANT_TO_REMOVE_FRIEND), popup.Dialog.textMessage.Text);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonLeft));

        popup.Show(UIPopup.PopupType.RETRIEVING_DATA_WITH_CANCEL, new UIDialog.OnButtonClick[] { () => answers.Add("cancel"), () => answers.Add("retry") });
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_BUTTON_CANCEL), popup.Dialog.buttonLeft.Text);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonLeft));

        Assert.Equal(new[] { "yes", "cancel" }, answers);
        Assert.False(popup.IsVisible);
    }

    /// <summary>
    /// The share popup as the menu layout holds it, and the dialog the main scene's social manager
    /// answers in.
    /// </summary>
    private static UIShareDialog ShareScene()
    {
        var gui = new GameObject("GUI");
        gui.SetActive(false);
        GuiScene.Dialog(gui.transform);
        var share = GuiScene.Child<dfPanel>(gui.transform, "Share").gameObject.AddComponent<UIShareDialog>();
        share.Textbox = GuiScene.Child<dfTextbox>(share, "Comment");
        share.Buttons = GuiScene.Child<dfPanel>(share, "Buttons");
        share.ShareButton = GuiScene.Child<dfButton>(share.Buttons, "ShareButton");
        share.DismissButton = GuiScene.Child<dfButton>(share.Buttons, "DismissButton");
        share.ScreenshotSprite = GuiScene.Child<dfTextureSprite>(share, "Screenshot");
        gui.SetActive(true);
        PlayerLoop.RunFrame();
        return share;
    }

    // Sharing a screenshot on Facebook. The popup shows the screenshot taken for it; the
    // post needs a sign-in, which the network refuses, so the game shows "try again" and posts
    // nothing.
    [Fact]
    public void ScreenshotSharedOnFacebookEndsInTryAgainWithoutSignIn()
    {
        UIShareDialog share = ShareScene();

        PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Facebook, SharingSubject.Profile);
        GuiScene.RunUntil(() => share.IsVisible);
        Assert.NotNull(share.ScreenshotSprite.Texture);
        share.Textbox.Text = "gg";
        share.Share();
        PlayerLoop.RunFrame();

        Assert.False(share.IsVisible);
        Assert.True(UIDialog.instance.IsVisible);
        Assert.Equal(LanguageManager.GetLocalizedString(LocalizationKey.ERROR_TRYAGAIN), UIDialog.instance.textMessage.Text);
        Assert.True(UIDialog.instance.buttonCenter.IsVisible);
    }

    // On Twitter the post waits for a sign-in that never comes; nothing is posted and no
    // dialog opens.
    [Fact]
    public void ScreenshotSharedOnTwitterWaitsForASignInThatNeverComes()
    {
        UIShareDialog share = ShareScene();
        var failures = new List<string>();
        TwitterManager.requestDidFailEvent += failures.Add;
        try
        {
            PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Twitter, SharingSubject.Scores);
            GuiScene.RunUntil(() => share.IsVisible);
            share.Textbox.Text = "gg";
            share.Share();
            for (int i = 0; i < 20; i++)
                PlayerLoop.RunFrame();
        }
        finally
        {
            TwitterManager.requestDidFailEvent -= failures.Add;
        }

        Assert.Empty(failures);
        Assert.False(UIDialog.instance.IsVisible);
    }
}
