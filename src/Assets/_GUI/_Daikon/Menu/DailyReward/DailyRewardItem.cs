/*
 * Fills one day card of the daily reward popup. Init sets the reagent, bonus and day texts, hides
 * the bonus panel when the bonus text is empty, switches on the art for the day and sets the
 * highlight.
 */
using Assets._GUI._Daikon.Menu.DailyReward;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Assets._GUI._Daikon.Menu.DailyReward
{
    public class DailyRewardItem : MonoBehaviour
    {
        public dfLabel ReagentsValue;
        public dfLabel GameBonus;
        public dfPanel GameBonusPanel;
        public dfLabel DayLabel;
        public GameObject Highlight;
        public List<RewardItem> RewardAssets;

        public void Init(string reagents, string gameBonus, string day, bool highlight, int dayNumber)
        {
            ReagentsValue.Text = reagents;
            GameBonus.Text = gameBonus;

            if (gameBonus == string.Empty) GameBonusPanel.Hide();
            else GameBonusPanel.Show();

            DayLabel.Text = day;

            // Day numbers are clamped to 1–7, so 0 uses the day-1 art and 9 the day-7 art. Without
            // a match, no art is switched on.
            var asset = RewardAssets.FirstOrDefault(a => a.Day == Mathf.Clamp(dayNumber, 1, 7));
            if(asset != null) asset.Assets.gameObject.SetActive(true);

            Highlight.SetActive(highlight);
        }
    }
}
