/*
 * Tracks an entity's experience and level, turning changes to exp into level ups and level downs.
 * Setting Exp calls LvlUp or LvlDown repeatedly until exp lies between PrevLvlExp and NextLvlExp,
 * and each step passes a stat boost to the onLevelChange callback. The thresholds grow by values
 * read from the shared LevelSettings instance, so LevelSettings.currentInstance must be assigned
 * before exp changes.
 */
using Assets._Common;

namespace Assets._Controllable._EntityPreferences
{
    using Assets._Controllable.BasicEntity;

    using UnityEngine;

    public class Level
    {
        public static int perDragonKillExp = 1000;
        public delegate void OnLevelChange(Statistics boost);

        public delegate void OnLevelUp(IEntityControllable entity);

        public readonly Statistics _afterLvlBoost;
        public readonly Statistics _afterLvlDownBoost;
        private int exp;

        private int prevLvlExp;
        private OnLevelChange onLevelChange;

        private OnLevelUp onLevelUp;

        private int level = 1; 
        private int nextLvlExp = 100; 
        private int expPerLevel = 100; 


        /// <summary>
        /// Counts level downs not yet regained. While it is positive, a level up decrements it
        /// instead of raising onLevelUp, so a regained level does not fire onLevelUp a second time.
        /// </summary>
        private int levelDownCounter;

        private IEntityControllable _entity;
        public Level(Statistics afterLevelBoost, OnLevelChange onLvlChange, IEntityControllable entity)
        {
            _afterLvlBoost = afterLevelBoost;
            this.onLevelChange = onLvlChange;
            _entity = entity;

            // The level-down boost is built by subtracting the level-up boost from a freshly
            // initialized Statistics. It is what onLevelChange receives on each level down.
            _afterLvlDownBoost = new Statistics();
            _afterLvlDownBoost.Initialize();
            _afterLvlDownBoost = Statistics.SubstractStats(_afterLvlDownBoost, _afterLvlBoost, false);
        }

        private void LvlUp()
        {
            if (level == Settings.maxLevel)
            {
                return;
            }

            // Moves the exp window up. With increaseExpPerLevel 90, going from level 1 to 2 moves
            // prevLvlExp from 0 to 100 and nextLvlExp from 100 to 290, while expPerLevel grows
            // from 100 to 190.
            prevLvlExp += expPerLevel;
            expPerLevel += Settings.increaseExpPerLevel;
            nextLvlExp += expPerLevel;
            level++;
            onLevelChange(_afterLvlBoost);

            if (levelDownCounter <= 0 && onLevelUp != null)
            {
                onLevelUp(_entity);

                levelDownCounter = 0;
            }
            else
            {
                levelDownCounter--;
            }
        }

        private void LvlDown()
        {
            if (level <= 0)
            {
                return;
            }

            // Undoes LvlUp's steps in reverse order. From prevLvlExp 100, nextLvlExp 290 and
            // expPerLevel 190, it restores 0, 100 and 100.
            nextLvlExp -= expPerLevel;
            expPerLevel -= Settings.increaseExpPerLevel;
            prevLvlExp -= expPerLevel;

            Debug.Log("Level down " + level + " " + _entity.EntityName);
            level--;
            onLevelChange(_afterLvlDownBoost);
            levelDownCounter++;
        }

        public void AddOnLevelUpDelegate(OnLevelUp onLevelUp)
        {
            this.onLevelUp += onLevelUp;
        }

        public void RemoveOnLevelUpDelegate(OnLevelUp onLevelUp)
        {
            this.onLevelUp -= onLevelUp;
        }

        public int Exp
        {
            get
            { 
                return exp;
            }

            set
            {
                exp = value;
                // The up loop runs first. One assignment can cross several levels in either
                // direction, and the down loop stops at level 0.
                while (exp >= nextLvlExp && level < Settings.maxLevel)
                {
                    LvlUp();
                }

                while (exp < prevLvlExp && level > 0)
                {
                    LvlDown();
                }
            }
        }

        public int Lvl
        {
            get
            {
                return level;
            }
        }

        public int NextLvlExp
        {
            get
            {
                return nextLvlExp;
            }
        }

        public int PrevLvlExp
        {
            get
            {
                return prevLvlExp;
            }
        }

        public static LevelSettings Settings
        {
            get
            {
                return LevelSettings.currentInstance;
            }
        }

        public Statistics AfterLvlBoost
        {
            get
            {
                return _afterLvlBoost;
            }
        }
    }
}
