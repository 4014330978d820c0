/*
 * Shows one row of a player summary table: avatar, kills plus assists, deaths, level, and up to
 * three build icons for weapon, garment and talisman. It has two entry points. Init with a live
 * hero is followed by Refresh, which re-reads score and inventory and rewrites only the labels
 * that changed. Init with a HeroSummaryContainer fills the row once from stored values and icons.
 * An add-friend button sends a contact invitation by player name through the chat client and then
 * hides itself.
 */
using System.Collections.Generic;
using Assets._Client;
using UnityEngine;
using Assets._Shop;
using Assets._Controllable;
using Assets._Manager;
using Assets._Inventory.New;
using _GUI._Daikon.Popup;

namespace _GUI._Daikon.Item {
    public class HUDSummaryPlayerItem : MonoBehaviour {
        public dfTextureSprite avatar;
        public dfSprite avatarBackground;
        /// <summary>
        /// Alternate background and name gradient colours used when the row belongs to the local
        /// player.
        /// </summary>
        public dfSprite avatarBackgroundHighlighted;
        public Color32 HighlightedPlayerName;
        public Color32 HighlightedPlayerNameBottom;

        public dfLabel playerName;
        public dfLabel killsLabel;
        public dfLabel deathsLabel;
        public dfLabel levelLabel;

        /// <summary>
        /// Build slots: 1 shows the weapon icon, 2 the garment or defense icon, 3 the talisman or
        /// power icon.
        /// </summary>
        public dfTextureSprite itemBuild1;
        public dfTextureSprite itemBuild2;
        public dfTextureSprite itemBuild3;

        public dfButton AddFriendButton;

        /// <summary>
        /// Set only by the live-hero Init; Refresh does nothing while it is null.
        /// </summary>
        private IHeroControllable hero;
        /// <summary>
        /// Last values written to the labels, which Refresh compares to skip unchanged text; -1
        /// means not yet set.
        /// </summary>
        private int kills = -1;
        private int deaths = -1;
        private int level = -1;
        private string heroName = string.Empty;
        /// <summary>
        /// Name used for friend invites: the entity name after the live Init, the account player
        /// name after the summary Init.
        /// </summary>
        private string _playerName = string.Empty;

        public void Awake() {
            // Rows without a button have no invite action.
            if(AddFriendButton != null) {
                AddFriendButton.Click += OnAddFriendClick;
            }
        }

        /// <summary>
        /// A null hero leaves the row untouched. Unlike the summary Init, this neither highlights
        /// the local player nor hides the friend button.
        /// </summary>
        public void Init(IHeroControllable hero) {
            if(hero == null) {
                return;
            }

            this.heroName = hero.EntityName;

            this.hero = hero;
            this.avatar.Texture = hero.Icon;
            
            // The kills column shows kills plus assists, so 5 kills and 7 assists display as 12.
            kills = hero.Score.Kills + hero.Score.Assists;
            killsLabel.Text = kills.ToString();
            deaths = hero.Score.Deaths;
            deathsLabel.Text = deaths.ToString();
            level = hero.Lvl;
            levelLabel.Text = level.ToString();
            playerName.Text = hero.EntityName;
            _playerName = hero.EntityName;

            RefreshItems();
        }

        private void OnAddFriendClick(dfControl control, dfMouseEventArgs mouseEvent) {
            // Any result other than TooManyContacts shows no dialog, and the button is hidden in
            // every case.
            XmppClient.ErrorCode res = XmppClient.instance.Invite(this._playerName);

            if(res == XmppClient.ErrorCode.TooManyContacts) {
                UIDialog.instance.Show( 
                    Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.CANNOT_HAVE_MORE_CONTACTS) + " " + 
                    XmppClient.MaxNumberOfContacts + " " + 
                    Assets._Manager.LanguageManager.GetLocalizedString(Assets._Manager.LocalizationKey.CONTACTS), 
                    UIDialog.DialogType.OK, 
                    true);             
            }

            this.AddFriendButton.Hide();
        }

        public void Init(HeroSummaryContainer hero, bool isMultiplayer, bool isBot) {
            if(hero == null) {
                return;
            }

            this.heroName = hero.EntityName;

            HighlightLocalPlayer();

            // The friend button is hidden for single-player games, bots, the local account, and
            // anyone already a contact or already invited.
            if(!isMultiplayer || isBot || hero.PlayerName == PlayerAccount.PlayerName 
               || XmppClient.instance.HasUserInContacts(hero.PlayerName) 
               || XmppClient.instance.IsUserInvitedToFriends(hero.PlayerName)) {
                if(this.AddFriendButton != null) {
                    this.AddFriendButton.Hide();
                }
            }
            
            try {
                // Texture lookup failures are swallowed, leaving the avatar's current texture.
                avatar.Texture = TextureManager.instance.GetTexture(hero.Icon);
            } catch {
            }

            kills = hero.Kills + hero.Assists;
            killsLabel.Text = kills.ToString();
            deaths = hero.Deaths;
            deathsLabel.Text = deaths.ToString();
            level = hero.Lvl;
            levelLabel.Text = level.ToString();
            playerName.Text = hero.PlayerName;
            _playerName = hero.PlayerName;

            // Icons come from the container's precomputed slot icons rather than an inventory
            // scan, in the same slot order as RefreshItems.
            ShowIconForSummaryContainer(hero.defenseSlotIcon, itemBuild2);
            ShowIconForSummaryContainer(hero.damageSlotIcon, itemBuild1);
            ShowIconForSummaryContainer(hero.powerSlotIcon, itemBuild3);
        }

        private void HighlightLocalPlayer() {
            // Compares the player manager's name with heroName, which holds the entity name, so
            // the highlight depends on those two matching.
            if(PlayerManager.instance.PlayerName == heroName) {
                avatarBackgroundHighlighted.Show();
                playerName.Color = HighlightedPlayerName;
                playerName.BottomColor = HighlightedPlayerNameBottom;
                avatarBackground.Hide();
            } else {
                avatarBackground.Show();
                avatarBackgroundHighlighted.Hide();
            }
        }

        private void ShowIconForSummaryContainer(Texture2D Icon, dfTextureSprite itemBuildTexture) {
            if(Icon != null) {
                itemBuildTexture.Show();
                itemBuildTexture.Texture = Icon;
            } else {
                itemBuildTexture.Hide();
            }
        }

        public void Refresh() {
            if(hero == null) {
                return;
            }

            // Only changed values are rewritten to the labels.
            if(kills != (hero.Score.Kills + hero.Score.Assists)) {
                kills = (hero.Score.Kills + hero.Score.Assists);
                killsLabel.Text = kills.ToString();
            }
            if(deaths != hero.Score.Deaths) {
                deaths = hero.Score.Deaths;
                deathsLabel.Text = deaths.ToString();
            }
            if(level != hero.Lvl) {
                level = hero.Lvl;
                levelLabel.Text = level.ToString();
            }

            // Build icons are recomputed on every Refresh, not just when something changes.
            RefreshItems();
        }

        /// <summary>
        /// Needs hero to be set, which holds on the live-hero paths that call it.
        /// </summary>
        private void RefreshItems() {
            var weapons     = hero.Inventory.GetSlotsByCategory(ShopCategory.Weapon);
            var garments    = hero.Inventory.GetSlotsByCategory(ShopCategory.Garment);
            var talismans   = hero.Inventory.GetSlotsByCategory(ShopCategory.Talisman);
            
            setBuildItemTesture(garments,   itemBuild2);
            setBuildItemTesture(weapons,    itemBuild1);
            setBuildItemTesture(talismans,  itemBuild3);
        }

        /// <summary>
        /// Returns the icon of the highest-tier item in the slots. Empty slots are skipped, and on
        /// a tie the first item found wins: a lower-tier item followed by two higher-tier items
        /// yields the first of the two higher ones. Returns null when no slot holds an item above
        /// tier None.
        /// </summary>
        public static Texture2D GetMaxTierItemIcon(List<Assets._Inventory.New.ISlot<IBaseItem>> slots) {
            Assets._Inventory.New.IBaseItem maxIcon     = null;
            Assets._Inventory.New.ItemTier maxTier      = Assets._Inventory.New.ItemTier.None;

            for(int i = 0; i < slots.Count; i++) {
                if(slots[i].Item == null) {
                    continue;
                }

                if(slots[i].Item.ItemTier > maxTier) {
                    maxTier = slots[i].Item.ItemTier;
                    maxIcon = (Assets._Inventory.New.IBaseItem)slots[i].Item;
                }
            }

            // maxIcon is non-null whenever maxTier has moved above None.
            if(maxTier != Assets._Inventory.New.ItemTier.None) {
                return maxIcon.Icon;
            }

            return null;
        }

        /// <summary>
        /// Shows the sprite with the best icon, or hides it when no item qualifies.
        /// </summary>
        private void setBuildItemTesture(List<Assets._Inventory.New.ISlot<IBaseItem>> slots, dfTextureSprite itemBuildTexture) {
            Texture2D itemTexture = GetMaxTierItemIcon(slots);

            if(itemTexture != null) {
                itemBuildTexture.Show();
                itemBuildTexture.Texture = itemTexture;
            } else {
                itemBuildTexture.Hide();
            }
        }
    }
}
