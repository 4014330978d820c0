/*
 * One row in the list of incoming friend invitations. Setup stores the contact and shows its name,
 * and Accept or Decline hands that contact to the XmppClient singleton. Level and avatar arrive
 * later through OnUserProfileSetup, which also hides the preloader. DisplayAcceptButton toggles
 * whether the row offers Accept.
 */
using Assets;
using UnityEngine;

public class BecomeFriendInvitationListItem : MonoBehaviour
{
    public dfButton AcceptButton;
    public dfButton DeclineButton;
    public dfLabel UsernameLabel;
    public dfLabel Level;
    public dfTextureSprite IconTextureSprite;
    public dfControl Preloader;

    private dfControl _mainControl;
    private XmppContact _contact;

    /// <summary>
    /// Username and UserID read the stored contact, so Setup must run before they are used.
    /// </summary>
    public string Username
    {
        get { return _contact.Name; }
    }

    public int UserID
    {
        get { return _contact.ID; }
    }

    public dfControl MainControl
    {
        get { return _mainControl; }
    }

    public void Awake()
    {
        // Handlers are attached once and act on whichever contact Setup last stored.
        AcceptButton.Click += OnAcceptButtonClick;
        DeclineButton.Click += OnDeclineButtonClick;
        _mainControl = GetComponent<dfControl>();
    }

    public void Setup(XmppContact contact)
    {
        _contact = contact;
        UsernameLabel.Text = _contact.Name;
    }

    private void OnDeclineButtonClick(dfControl control, dfMouseEventArgs mouseevent)
    {
        PersistentSingleton<XmppClient>.instance.RejectInvitation(_contact);
    }

    private void OnAcceptButtonClick(dfControl control, dfMouseEventArgs mouseevent)
    {
        PersistentSingleton<XmppClient>.instance.AcceptInvitation(_contact);
    }

    public void SetAccountLevel(int accountLevel)
    {
        Level.Text = accountLevel.ToString();
    }

    public void SetIcon(Texture2D texture)
    {
        IconTextureSprite.Texture = texture;
    }

    public void OnUserProfileSetup(Galmetec.ServerEngine.Client.Model.UserProfileDTO userProfile)
    {
        SetAccountLevel(userProfile.AccountLevel);
        SetIcon(AvatarManager.instance.GetAvatarByName(userProfile.Avatar).Texture);

        Preloader.Hide();
    }

    public void DisplayAcceptButton(bool display)
    {
        if (display)
        {
            AcceptButton.Show();
        }
        else
        {
            AcceptButton.Hide();
        }
    }
}
