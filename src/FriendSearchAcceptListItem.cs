/*
 * Shows one user from a friend search and lets the player send a friend invite to them. Setup
 * reads the user's profile and asks XmppClient whether that user is already invited or already a
 * friend. The layout is then redrawn at the end of the frame as one of three states: pending
 * invite, friend with live status, or add-to-friends with the invite button enabled. The
 * XmppClient contact-added and last-activity events, subscribed in Start and removed in OnDestroy,
 * move the row into the friend state and keep its status current. A successful invite click marks
 * the row invited and redraws it.
 */
using Assets;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendSearchAcceptListItem : MonoBehaviour
{
    public enum SubPanelType
    {
        AcceptReject,
        Invite
    }
    /// <summary>
    /// Each value forces one of the three branches of the private SetupLayout through the public
    /// overload.
    /// </summary>
    public enum PrefabLayout
    {
        IsFriend,
        Invited,
        NotFriend
    }
    public dfTextureSprite AvatarIcon;
    /// <summary>
    /// PlayerName is only the visible label. Username is the string used to match XmppClient events
    /// and to send invites.
    /// </summary>
    [Obsolete("Only for label puprose. Use Username for proper string.")]
    public dfLabel PlayerName;
    public dfLabel PlayerStatusLabel;
    public dfControl OnlineStatusControl;
    public dfControl InGameStatusControl;
    public dfControl OfflineStatusControl;
    public dfButton InviteButton;
    public dfControl AddFriendIcon;
    public dfControl PendingInvitationIcon;
    public dfControl IsYourFriendIcon;
    public dfLabel Level;
    public dfControl OnlineStatusPanel;
    public dfLabel TextNotification;

    private dfScrollPanel _parentPanel;
    /// <summary>
    /// Together with _friendContact this flag picks the layout. It also stops repeat invites from
    /// the button.
    /// </summary>
    private bool _userIsInvited = false;
    private dfControl _mainControl;
    /// <summary>
    /// A non-null contact means the user is on the friend list. It then wins over the invite flag
    /// when the layout is chosen.
    /// </summary>
    private XmppContact _friendContact;
    private string _username = string.Empty;
    private UserProfileDTO _userProfileDTO;

    public string Username { get { return _username; } }
    public dfControl MainControl { get { return _mainControl; } }

    /// <summary>
    /// Everything starts hidden and the invite button is disabled, so nothing is usable until a
    /// deferred SetupLayout picks a state.
    /// </summary>
    public void Awake()
    {
        _mainControl = GetComponent<dfControl>();

        InviteButton.Click += OnInviteButtonClick;

        HideStatusIcons();
        HideButtonIcons();
        HideOnlineStatusPanel();
        HideTextNotification();
    }

    private void ShowAddToFriendsListText()
    {
        TextNotification.Show();
        TextNotification.LocalizationKey = LocalizationKey.ADD_TO_FRIENDS_LIST.ToString();
        TextNotification.Text = LanguageManager.GetLocalizedString(LocalizationKey.ADD_TO_FRIENDS_LIST);
    }

    private void ShowPendingInviteText()
    {
        TextNotification.Show();
        TextNotification.LocalizationKey = LocalizationKey.INVITE_PENDING.ToString();
        TextNotification.Text = LanguageManager.GetLocalizedString(LocalizationKey.INVITE_PENDING);
    }

    private void HideTextNotification()
    {
        TextNotification.Hide();
    }

    private void ShowOnlineStatusPanel()
    {
        OnlineStatusPanel.Show();
    }

    private void HideOnlineStatusPanel()
    {
        OnlineStatusPanel.Hide();
    }

    /// <summary>
    /// Matches by name and only redraws rows that already hold a friend contact, so a status change
    /// never shows the status panel on a pending or non-friend row.
    /// </summary>
    private void OnLastActivityChange(XmppContact contact)
    {
        if (contact.Name == Username && _friendContact != null)
        {
            SetupStatus(contact.Status);
        }
    }

    /// <summary>
    /// When the client adds a contact with this row's name, the row keeps that contact and its next
    /// layout is the friend layout, whatever the invite flag says.
    /// </summary>
    private void OnContactAdded(XmppContact contact)
    {
        if (contact.Name == Username)
        {
            _friendContact = contact;
            ShowInvitePanel();
        }
    }

    public void Start()
    {
        XmppClient.instance.OnAddContact += OnContactAdded;
        XmppClient.instance.OnLastActivityChange += OnLastActivityChange;
    }

    public void OnDestroy()
    {
        // The client instance is checked for null because this row can be destroyed after the
        // client is gone.
        if (XmppClient.instance != null)
        {
            XmppClient.instance.OnAddContact -= OnContactAdded;
            XmppClient.instance.OnLastActivityChange -= OnLastActivityChange;
        }
    }

    /// <summary>
    /// A repeat click after a successful invite does nothing.
    /// </summary>
    public void OnInviteButtonClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        if (_userIsInvited)
        {
            return;
        }

        // Only TooManyContacts stops the flow: the dialog shows the contact limit and the row
        // stays uninvited, so the button still works. Any other return code marks the row invited.
        if (XmppClient.instance.Invite(_username) == XmppClient.ErrorCode.TooManyContacts)
        {
            _GUI._Daikon.Popup.UIDialog.instance.Show(LanguageManager.GetLocalizedString(LocalizationKey.CANNOT_HAVE_MORE_CONTACTS) + " "
                                                      + XmppClient.MaxNumberOfContacts + " " + LanguageManager.GetLocalizedString(LocalizationKey.CONTACTS),
                _GUI._Daikon.Popup.UIDialog.DialogType.OK, true
                );

            return;
        }


        _userIsInvited = true;
        ShowInvitePanel();
    }

    public void Setup(UserProfileDTO userProfileDto, dfScrollPanel parentPanel)
    {
        AvatarIcon.Texture = Singleton<AvatarManager>.instance.GetAvatarByName(userProfileDto.Avatar).Texture;
        PlayerName.Text = userProfileDto.Username;
        _username = userProfileDto.Username;

        _parentPanel = parentPanel;
        // The invite flag and the friend contact are both read fresh from the client here, so a
        // reused row shows the state of its new user.
        _userIsInvited = XmppClient.instance.IsUserInvitedToFriends(_username);
        _friendContact = XmppClient.instance.GetFriendFromList(_username);
        Level.Text = userProfileDto.AccountLevel.ToString();

        _userProfileDTO = userProfileDto;

        ShowInvitePanel();
    }

    /// <summary>
    /// Priority: a pending invite applies only while no friend contact exists, then the friend
    /// layout, otherwise the add layout. For example, invited true with a non-null contact shows
    /// the friend icon and the live status.
    /// </summary>
    private void SetupLayout()
    {
        HideButtonIcons();
        HideStatusIcons();
        HideStatus();

        if (_userIsInvited && _friendContact == null)
        {
            OnlineStatusControl.Hide();

            PendingInvitationIcon.Show();
            ShowPendingInviteText();
        }
        else if (_friendContact != null)
        {
            OnlineStatusControl.Show();

            IsYourFriendIcon.Show();
            SetupStatus(_friendContact.Status);
        }
        else
        {
            ShowAddToFriendsListText();
            // This is the only place the invite button is enabled again after HideButtonIcons
            // turned it off.
            InviteButton.Enable();
            AddFriendIcon.Show();
        }
    }

    /// <summary>
    /// Overwrites the invite and friend state and then redraws at once, without the end-of-frame
    /// delay. IsFriend with a null contact falls through to the add layout, because the invite flag
    /// is also cleared. An unknown value keeps the current state.
    /// </summary>
    public void SetupLayout(PrefabLayout layoutType, XmppContact friendContact = null)
    {
        switch (layoutType)
        {
            case PrefabLayout.Invited:
                _userIsInvited = true;
                _friendContact = null;
                break;
            case PrefabLayout.IsFriend:
                _userIsInvited = false;
                _friendContact = friendContact;
                break;
            case PrefabLayout.NotFriend:
                _userIsInvited = false;
                _friendContact = null;
                break;
            default:
                break;
        }

        HideStatus();
        SetupLayout();
    }

    /// <summary>
    /// Shows the status panel and clears the notification text, then shows the label and icon for
    /// Online, Playing or Offline. Any other status leaves the panel visible with no label or icon.
    /// </summary>
    private void SetupStatus(XmppStatus contactStatus)
    {
        HideStatusIcons();
        OnlineStatusPanel.Show();
        HideTextNotification();

        switch (contactStatus)
        {
            case XmppStatus.Online:
                PlayerStatusLabel.Show();
                PlayerStatusLabel.LocalizationKey = LocalizationKey.ONLINE.ToString();
                PlayerStatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.ONLINE);
                OnlineStatusControl.Show();
                break;
            case XmppStatus.Playing:
                PlayerStatusLabel.Show();
                PlayerStatusLabel.LocalizationKey = LocalizationKey.INGAME.ToString();
                PlayerStatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.INGAME);
                InGameStatusControl.Show();
                break;
            case XmppStatus.Offline:
                PlayerStatusLabel.Show();
                PlayerStatusLabel.LocalizationKey = LocalizationKey.OFFLINE.ToString();
                PlayerStatusLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.OFFLINE);
                OfflineStatusControl.Show();
                break;
            default:
                break;
        }
    }

    private void HideStatus()
    {
        OnlineStatusPanel.Hide();
    }

    private void HideStatusIcons()
    {
        PlayerStatusLabel.Hide();
        OnlineStatusControl.Hide();
        InGameStatusControl.Hide();
        OfflineStatusControl.Hide();
    }

    /// <summary>
    /// Disables the invite button as well as hiding the icons, so every layout starts
    /// non-interactive.
    /// </summary>
    private void HideButtonIcons()
    {
        AddFriendIcon.Hide();
        PendingInvitationIcon.Hide();
        IsYourFriendIcon.Hide();
        InviteButton.Disable();
    }

    /// <summary>
    /// Each call starts its own coroutine. Several calls in one frame each run SetupLayout at the
    /// end of that frame, using the state as it is then.
    /// </summary>
    public void ShowInvitePanel()
    {
        StartCoroutine(DelayedShoInvitePanel());
    }

    private IEnumerator DelayedShoInvitePanel()
    {
        // The layout waits until the end of the current frame, so field changes made earlier in
        // the same frame are all taken into account.
        yield return new WaitForEndOfFrame();
        SetupLayout();
    }
}
