/*
 * Holds the tunable experience values as a serializable object. Level reads the active set through
 * the static currentInstance.
 */
using System;

namespace Assets._Controllable._EntityPreferences
{
    [Serializable]
    public class LevelSettings
    {
        /// <summary>
        /// Level.Settings returns this field, so it must be set before any Level's exp changes or
        /// its level reaches a threshold.
        /// </summary>
        public static LevelSettings currentInstance;

        public int perPlayerLevelKillExp;

        public int perPlayerBaseKillExp;

        public int perPlayerLevelAssistExp;

        public int perPlayerBaseAssistExp;

        public int finishKillingSpree;

        public int per2ndKill;

        public int per3rdKill;

        public int perDoubleKill;

        public int perTripleKill;

        public int perFirstBlood;

        public int perLowerLevel;

        public int perUpperLevel;

        public int bonusExpForMinionFromConquest;

        public int expForSteal;

        public int expForStealForThief;

        public int expPerSecond;

        /// <summary>
        /// Added to the exp cost of each next level on every level up. For example, a cost of 100
        /// becomes 190.
        /// </summary>
        public int increaseExpPerLevel = 90;

        /// <summary>
        /// LvlUp does nothing at this level, and the up loop in Exp stops there.
        /// </summary>
        public int maxLevel = 13;

        public int startLevel = 1;
    }
}
