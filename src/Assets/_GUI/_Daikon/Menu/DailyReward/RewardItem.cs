/*
 * Pairs a day number with the control DailyRewardItem switches on for that day.
 */
using System;

namespace Assets._GUI._Daikon.Menu.DailyReward
{
    [Serializable]
    public class RewardItem
    {
        public int Day;
        public dfControl Assets;
    }
}
