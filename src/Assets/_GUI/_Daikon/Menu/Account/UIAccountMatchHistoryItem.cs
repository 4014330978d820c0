/*
 * Fills one match-history row from a server Match. Each stat goes into the next free slot of the
 * winner or looser team list, in stats order. The viewing player's stat also sets the result and
 * game-mode labels. Slots left unused are hidden. The player's avatar is reordered within its team
 * and the panel is laid out again. Finally the map icon is picked.
 */
using System.Collections.Generic;
using Assets._Manager;
using Assets.maps;
using Galmetec.ServerEngine.Client.Model;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Account
{
    public class UIAccountMatchHistoryItem: MonoBehaviour
    {
        public Color32 VictoryColor;
        public Color32 DefeteColor;
        public dfLabel Result;
        public dfLabel GameModeLabel;
        public dfTextureSprite MapIcon;

        public GameObject playerPrefab;
        public List<UIAccountMatchHistoryAvatart> winnerTeam;
        public List<UIAccountMatchHistoryAvatart> looserTeam;
        public dfControl Control;

        public void Initialise(Match match, int PlayerUserId)
        {

            // These are the next free slot indexes; after the loop each one equals the number of
            // slots its team used.
            int loosersTeamIndex = 0;
            int winnersTeamIndex = 0;
            List<UserMatchStat> stats = match.UserStats;
            UIAccountMatchHistoryAvatart player = null;
            bool isWinner = false;
            foreach (UserMatchStat userStat in stats)
            {
                var isPlayer = PlayerUserId == userStat.UserId;

                UIAccountMatchHistoryAvatart avatar;
                if (userStat.IsWin)
                {
                    avatar = winnerTeam[winnersTeamIndex++];
                }
                else
                {
                    avatar = looserTeam[loosersTeamIndex++];
                }

                avatar.Initialise(userStat, isPlayer);

                if (isPlayer)
                {
                    player = avatar;
                    isWinner = userStat.IsWin;
                    // Result and game mode are set only if PlayerUserId appears in the stats;
                    // otherwise those labels keep their earlier text.
                    this.SetResult(userStat.IsWin);
                    SetGameMode(match);
                }

                avatar.Control.Show();
            }

            // Slots from the used count up to index 2 are hidden, so each team list is expected to
            // hold three avatars; for example, two losers leave slot 2 hidden.
            for (int i = loosersTeamIndex; i < 3; i++)
            {
                looserTeam[i].Control.Hide();
            }

            for (int i = winnersTeamIndex; i < 3; i++)
            {
                winnerTeam[i].Control.Hide();
            }

            if(player != null)
            {
                // A winner's avatar is brought to the front of its siblings and a loser's is sent
                // to the back. PerformLayout then reflows the team panel so that the new order
                // shows.
                if(isWinner)
                {
                    player.Control.BringToFront();
                }
                else
                {
                    player.Control.SendToBack();
                }

                player.Control.Parent.GetComponent<dfPanelFlowLayout>().PerformLayout();
            }

            this.SetMapIcon(match.Map);
        }

        private void SetGameMode(Match match)
        {
            // Region "offline" marks a practice match; online matches are labelled ranked or
            // non-ranked.
            if (match.Region == "offline")
            {
                GameModeLabel.Text = LanguageManager.GetLocalizedString(LocalizationKey.PRACTICE_GAME);
            }
            else
            {
                GameModeLabel.Text = LanguageManager.GetLocalizedString(match.IsRanked ? LocalizationKey.RANKED_GAME : LocalizationKey.NON_RANKED_GAME);
            }
        }

        void SetResult(bool isWin)
        {
            Result.Text = LanguageManager.GetLocalizedString(isWin ? "Victory" : "Defeat"); 
            Result.Color = isWin ? VictoryColor : DefeteColor;
        }

        void SetMapIcon(string mapName)
        {
            // The name is tried first as a scene and then as a map name. If no prefab matches, the
            // "Random" entry is used. Only when that is missing too is an error logged, and the
            // icon keeps its old texture.
            var map = MapManager.instance.GetMapFromScene(mapName) ?? MapManager.instance.GetMap(mapName);
            var mapPrefab = UIMapManager.instance.AvailableMaps.Find(obj => map != null && obj.MapName == map.mapName);
            if (mapPrefab == null)
            {
                mapPrefab = UIMapManager.instance.AvailableMaps.Find(obj => obj.MapName == "Random");
            }

            if (mapPrefab != null)
            {
                this.MapIcon.Texture = mapPrefab.Texture;
            }
            else
            {
                Debug.LogError("Unknown Map: " + (map != null ? map.mapName : mapName));
            }
        }
    }
}
