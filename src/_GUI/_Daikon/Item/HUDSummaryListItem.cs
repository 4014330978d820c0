/*
 * Shows one hero's avatar, name, kills, deaths and level as a summary list row. Init fills every
 * field, and Refresh rewrites only the labels whose cached value differs from the hero's current
 * one.
 */
using UnityEngine;
using Assets;
using Assets._Network;
using Assets._Network.Photon;
using Assets.game;
using Assets._Client;
using Assets._GUI;
using Matrix.Xml;
using Assets.maps;

namespace _GUI._Daikon.Item {
    public class HUDSummaryListItem : MonoBehaviour {
        public dfTextureSprite avatar;
        public dfLabel playerName, killsLabel, deathsLabel, levelLabel;

        IHeroControllable hero;

        /// <summary>
        /// The cached values start at -1 and are set by Init. Refresh needs Init to have run first,
        /// since until then hero is null.
        /// </summary>
        int kills = -1, deaths = -1, level = -1;

        public void Init(IHeroControllable hero) {
            this.hero = hero;
            avatar.Texture = hero.Icon;
            kills = hero.Score.Kills;
            killsLabel.Text = kills.ToString();
            deaths = hero.Score.Deaths;
            deathsLabel.Text = deaths.ToString();
            level = hero.Lvl;
            levelLabel.Text = level.ToString();
            playerName.Text = hero.EntityName;
        }

        /// <summary>
        /// Comparing against the cache avoids reassigning label text on every call when nothing
        /// changed.
        /// </summary>
        public void Refresh() {
            if(kills != hero.Score.Kills) {
                kills = hero.Score.Kills;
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
        }
    }
}
