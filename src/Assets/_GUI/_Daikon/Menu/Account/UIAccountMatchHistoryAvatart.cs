/*
 * Shows one participant of a past match: their hero icon, a highlighted background if they are the
 * viewing player, and a kills/deaths ribbon. Only the player's avatar shows a ribbon. It goes on
 * the left after a loss and on the right after a win; every other avatar keeps both ribbons
 * hidden.
 */
using Assets._OutGame;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    public class UIAccountMatchHistoryAvatart: MonoBehaviour
    {
        public dfTextureSprite AvatarIcon;
        public dfSprite Background;

        public dfControl LeftRibbon;
        public dfControl RightRibbon;

        public dfLabel KillsLabelLeft;
        public dfLabel DeathsLabelLeft;

        public dfLabel KillsLabelRight;
        public dfLabel DeathsLabelRight;

        public void Initialise(UserMatchStat userStat, bool isPlayer)
        {
            // Only the first word of the character name is used as the icon key; for example, "X
            // Y" looks up the icon for "X".
            AvatarIcon.Texture = Singleton<TextureManager>.instance.GetIconForEntity(userStat.Character.Split(' ')[0]);
            Background.SpriteName = isPlayer ? "shop-champion-active" : "shop-champion";
            ResetRibbon(userStat.IsWin, isPlayer, userStat.Kills, userStat.Deaths);
        }

        private void ResetRibbon(bool winner, bool isPlayer, int kills, int deaths)
        {
            LeftRibbon.Hide();
            RightRibbon.Hide();

            if (isPlayer)
            {
                if (!winner)
                {
                    KillsLabelLeft.Text = kills.ToString();
                    DeathsLabelLeft.Text = deaths.ToString();
                    LeftRibbon.Show();
                }
                else
                {
                    KillsLabelRight.Text = kills.ToString();
                    DeathsLabelRight.Text = deaths.ToString();
                    RightRibbon.Show();
                }
            }
        }

        /// <summary>
        /// The ribbons' parent serves as this avatar's container, which the match history row
        /// shows, hides and reorders.
        /// </summary>
        public dfControl Control { get { return LeftRibbon.Parent; } }
    }
}
