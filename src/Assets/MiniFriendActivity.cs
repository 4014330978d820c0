/*
 * Renders one friend row in the compact friends menu, showing whether the contact is online, in a
 * game or offline, and whether they are queued or picked for the party. Setup must run first: it
 * stores the contact and the owning UIMiniFriendsMenu, then SetupActivity applies the status icons
 * and records the status that later clicks check. A click toggles party membership through the
 * parent menu, but only while the stored status is Online. A contact that turns to Playing is
 * taken out of the party and moved to the bottom of the list.
 */
using UnityEngine;
using _GUI._Daikon.Core;

namespace Assets
{
    public class MiniFriendActivity : UIElement
    {
        public dfControl ActiveIconControl;
        public dfLabel FriendNameLabel;
        public dfControl InGameIconControl;
        public dfControl ingameIcon;
        public dfControl onlineIcon;
        public dfControl inpartyIcon;

        /// <summary>
        /// The contact and the parent menu are both null until Setup runs, so Username, OnItemClick
        /// and SetupActivity all depend on Setup having been called first.
        /// </summary>
        private XmppContact _user;
        private XmppStatus _currentStatus;
        private dfControl _mainPanel;
        private UIMiniFriendsMenu _parentMenu;
        /// <summary>
        /// Local toggle flag flipped on every accepted click; it is kept apart from the menu's own
        /// party list and only decides whether the next click adds or removes.
        /// </summary>
        private bool _isAddedToParty = false;

        public string Username
        {
            get
            {
                return _user.Name;
            }
        }

        public XmppContact User
        {
            get
            {
                return _user;
            }
        }

        public dfControl MainPanel
        {
            get
            {
                return _mainPanel;
            }
        }

        public void Awake()
        {
            _mainPanel = GetComponent<dfControl>();
            _mainPanel.Click += OnItemClick;
        }

        private void OnItemClick(dfControl control, dfMouseEventArgs mouseevent)
        {
            // _currentStatus is written only by SetupActivity, so a row that has not been set up
            // keeps the enum default and is judged by that value.
            if (_currentStatus != XmppStatus.Online)
            {
                Debug.Log("Player is not online you can't invite him!");
                return;
            }

            _isAddedToParty = !_isAddedToParty;

            // The add runs only when the flag has just turned on, and the icon shows only if the
            // menu accepts the add. Turning the flag off, or a rejected add, goes to the
            // remove-and-hide branch.
            if (_isAddedToParty && _parentMenu.AddFriendToParty(_user, XmppStatus.Online))
            {
                ActiveIconControl.Show();
            }
            else
            {
                _parentMenu.RemoveFriendFromParty(_user);
                ActiveIconControl.Hide();
            }
        }

        private void RemoveThisComponent()
        {
            if (Control.Parent != null)
            {
                Control.Parent.RemoveControl(Control, true);
            }
        }

        /// <summary>
        /// Shows exactly one of the online, in-party or in-game icons for the status. For Online,
        /// isQueued decides whether the selection marker stays visible. Offline hides all three
        /// icons but leaves ActiveIconControl and InGameIconControl as they were.
        /// </summary>
        private void SetupActivity(XmppStatus status, bool isQueued = false)
        {
            _currentStatus = status;

            switch (status)
            {
                case XmppStatus.Online:
                    onlineIcon.Show();
                    inpartyIcon.Hide();
                    ingameIcon.Hide();
                    if (!isQueued)
                    {
                        ActiveIconControl.Hide();
                    }
                    else
                    {
                        ActiveIconControl.Show();
                    }
                    InGameIconControl.Hide();
                    break;
                case XmppStatus.Playing:
                    onlineIcon.Hide();
                    inpartyIcon.Hide();
                    ingameIcon.Show();

                    InGameIconControl.Show();
                    // Relies on _parentMenu already being assigned, which is why Setup stores the
                    // menu before calling SetupActivity.
                    _parentMenu.RemoveFriendFromParty(_user);
                    _parentMenu.PutItemOnBottom(_mainPanel);
                    break;
                case XmppStatus.Offline:
                    onlineIcon.Hide();
                    inpartyIcon.Hide();
                    ingameIcon.Hide();
                    break;
                default:
                    break;
            }
        }

        public void Setup(XmppContact contact, UIMiniFriendsMenu parentMenu, bool isQueued = false)
        {
            // Cleared first so that only SetupActivity, for an Online queued contact, can turn the
            // marker back on.
            ActiveIconControl.Hide();
            FriendNameLabel.Text = contact.Name;
            _user = contact;
            _parentMenu = parentMenu;

            SetupActivity(contact.Status, isQueued);

            // Runs after SetupActivity so that, for a queued contact, the in-party icon replaces
            // the online icon that SetupActivity has just shown.
            DisplayQueue(isQueued);
            _mainPanel.Hide();
            _mainPanel.Show();
        }

        private void DisplayQueue(bool isQueued)
        {
            if (isQueued)
            {
                onlineIcon.Hide();
                inpartyIcon.Show();
                ingameIcon.Hide();
            }
        }

        /// <summary>
        /// Reapplies the last known status as not queued. An Online contact then hides the
        /// selection marker and gets the plain online icon back.
        /// </summary>
        public void Unselect()
        {
            DisplayQueue(false);
            SetupActivity(_currentStatus, false);
        }
    }
}
