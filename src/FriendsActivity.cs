/*
 * Shows one entry in the full friends list: avatar, name, level and online or in-game status, with
 * a remove button and a profile button. Setup fills the row from an XmppContact, and status
 * changes then arrive through the XmppClient status event, subscribed in Awake and removed in
 * OnDestroy. The level shows "?" and the preloader stays up until OnUserProfileSetup delivers the
 * profile. That profile also enables the profile button's jump to the account menu. Removing a
 * friend asks for confirmation and hands the deletion to XmppClient.
 */
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;
using _GUI._Daikon.Popup;
using Assets;
using Assets._GUI._Daikon.Menu;
using Assets._GUI._Daikon.Menu.Account;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

public class FriendsActivity : MonoBehaviour
{
    public dfTextureSprite AvatarIcon;
    public dfLabel NameLabel;
    public dfControl ActiveStatusControl;
    public dfLabel StatusLabel;
    public dfButton RemoveFriendButton;
    public dfControl OnlineIcon;
    public dfControl InGameIcon;
    public dfLabel Level;
    public dfButton ProfileButton;
    public dfControl Preloader;
    public dfControl SelectedAvatarOverlay;

    /// <summary>
    /// Stays null until Setup runs, so Username and UserId fall back to an empty string and 0.
    /// </summary>
    private XmppContact _user;
    private XmppStatus _userStatus;
    private dfScrollPanel _parentScrollPanel;
    private dfControl _mainControl;

    public XmppStatus UserStatus { get { return _userStatus; } }
    public string Username {
        get
        {
            return _user == null ? string.Empty : _user.Name;
        }
    }
    public int UserId
    {
        get
        {
            return _user == null ? 0 : _user.ID;
        }
    }
    public dfControl MainControl { get { return _mainControl; } }
    /// <summary>
    /// Stays null until OnUserProfileSetup runs, and the profile button ignores clicks until then.
    /// </summary>
    public UserProfileDTO UserProfile { get; set; }

    public void Awake()
    {
        _mainControl = GetComponent<dfControl>();

        RemoveFriendButton.Click += OnRemoveFriendClicked;

        XmppClient.instance.OnXmppStatusReceived += OnStatusRecieve;

        ProfileButton.Click += OnProfileButtonClick;

        SelectedAvatarOverlay.Hide();

        // The press and release handlers show and hide the overlay as feedback while the profile
        // button is held down.
        ProfileButton.MouseDown += OnSelectedAvatarOverlayMouseDown;
        ProfileButton.MouseUp += OnSelectedAvatarOverlayMouseUp;
    }

    private void OnSelectedAvatarOverlayMouseUp(dfControl control, dfMouseEventArgs mouseevent)
    {
        SelectedAvatarOverlay.Hide();
    }

    private void OnSelectedAvatarOverlayMouseDown(dfControl control, dfMouseEventArgs mouseevent)
    {
        SelectedAvatarOverlay.Show();
    }

    private void OnProfileButtonClick(dfControl control, dfMouseEventArgs mouseevent)
    {
        var accountMenu = UIMenuManager.GetMenu(UIMenuType.Account) as UIAccountMenu;

        if (accountMenu != null && UserProfile != null)
        {
            accountMenu.NavigateToAccountMenu(UserProfile, Username);
        }
    }

    void OnRemoveFriendClicked(dfControl control, dfMouseEventArgs mouseevent)
    {
        // Both references are set only after Setup and Awake, so this guard makes clicks on a row
        // that is not set up do nothing.
        if (_parentScrollPanel == null || _mainControl == null)
        {
            return;
        }

        _GUI._Daikon.Popup.UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_DO_YOU_WANT_TO_REMOVE_FRIEND) 
            + " " + _user.Name + "?",
        _GUI._Daikon.Popup.UIDialog.DialogType.YES_NO,
        new _GUI._Daikon.Popup.UIDialog.OnButtonClick[]
        {
            () =>
            {
                // The Yes callback only asks the client to delete the friend; this handler does
                // not remove the row itself. The second callback, for No, does nothing.
                XmppClient.instance.DeleteFriend(_user);
            },
            () =>
            {
            }
        },
        true
        );
    }

    private void OnStatusRecieve(XmppContact contact)
    {
        // Matches by contact ID and skips updates that repeat the current status, so the label is
        // not reassigned for no change.
        if (_user.ID == contact.ID && contact.Status != _userStatus)
        {
            SetUserStatus(contact.Status);
        }
    }

    public void Setup(XmppContact user, Texture2D icon, dfScrollPanel parentScrollPanel)
    {
        // A null icon keeps whatever texture the sprite already has, for example one set earlier
        // by SetIcon.
        if (icon != null)
        {
            AvatarIcon.Texture = icon;
        }
        _parentScrollPanel = parentScrollPanel;
        // Called before _user is assigned, which works because SetUserStatus reads only its
        // argument.
        SetUserStatus(user.Status);
        NameLabel.Text = user.Name;
        _user = user;
        Level.Text = "?";

        _mainControl.Hide();
        _mainControl.Show();
    }

    /// <summary>
    /// Caches the status for UserStatus and the change check in OnStatusRecieve. A value outside
    /// the three cases is still cached but leaves the icons and label as they were. Invalidate
    /// makes the label redraw with the new text.
    /// </summary>
    public void SetUserStatus(XmppStatus userStatus)
    {
        _userStatus = userStatus;
        switch (userStatus)
        {
            case XmppStatus.Offline:
                OnlineIcon.Hide();
                InGameIcon.Hide();
                StatusLabel.LocalizationKey = LocalizationKey.OFFLINE.ToString();
                StatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.OFFLINE);
                break;
            case XmppStatus.Playing:
                InGameIcon.Show();
                OnlineIcon.Hide();
                StatusLabel.LocalizationKey = LocalizationKey.INGAME.ToString();
                StatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.INGAME);
                break;
            case XmppStatus.Online:
                InGameIcon.Hide();
                OnlineIcon.Show();
                StatusLabel.LocalizationKey = LocalizationKey.ONLINE.ToString();
                StatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.ONLINE);
                break;
            default:
                break;
        }

        StatusLabel.Invalidate();
    }

    void OnDestroy()
    {
        if (XmppClient.instance != null)
        {
            XmppClient.instance.OnXmppStatusReceived -= OnStatusRecieve;
        }
    }

    public void SetIcon(Texture2D texture)
    {
        AvatarIcon.Texture = texture;
    }

    /// <summary>
    /// Completes the row once the profile has loaded: it fills in the level and avatar and stores
    /// the profile so the profile button works, then hides the preloader.
    /// </summary>
    public void OnUserProfileSetup(UserProfileDTO userProfile)
    {
        Level.Text = userProfile.AccountLevel.ToString();
        SetIcon(AvatarManager.instance.GetAvatarByName(userProfile.Avatar).Texture);
        UserProfile = userProfile;
        Preloader.Hide();
    }

    /// <summary>
    /// Re-reads the status from the stored contact, so it needs Setup to have run first.
    /// </summary>
    public void RefreshStatus()
    {
        SetUserStatus(_user.Status);
    }
}
