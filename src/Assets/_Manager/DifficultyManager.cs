/*
 * Holds one global difficulty value as a float and maps it to three levels. The value is set at
 * Start, through the level setter, or at runtime through the "difficulty" remote console command,
 * which is registered in Start and removed in OnDestroy.
 */
using System;
using Assets._Debug;
using Assets._Manager;

namespace Assets._Manager
{
    internal class DifficultyManager : Singleton<DifficultyManager>
    {
        public enum DiffLvl
        {
            Easy,
            Medium,
            Hard
        }

        #region Static values
        /// <summary>
        /// Raw values for each level; each value also serves as the lower threshold of its level.
        /// </summary>
        public const float Easy = 0.25f;
        public const float Medium = 0.5f;
        public const float Hard = 0.75f;
        #endregion

        /// <summary>
        /// Raw value with no clamping, so the console command can store any float, including values
        /// below Easy or above 1.
        /// </summary>
        public float Difficulty
        {
            get;
            set;
        }

        public DiffLvl DifficultyLevel
        {
            get
            {
                // Thresholds: below Medium is Easy, from Medium up to Hard is Medium, and
                // anything from Hard up is Hard.
                if (Difficulty < Medium)
                {
                    return DiffLvl.Easy;
                }
                else
                {
                    if (Difficulty < Hard)
                    {
                        return DiffLvl.Medium;
                    }
                    else
                    {
                        return DiffLvl.Hard;
                    }
                }
            }
            // Writing a level stores that level's threshold constant. Reading it back returns the
            // same level, so Hard gives 0.75, which reads as Hard. Any out-of-range enum value
            // falls to the default branch and leaves Difficulty unchanged.
            set
            {
                switch (value)
                {
                    case DiffLvl.Easy:
                        Difficulty = Easy;
                        break;
                    case DiffLvl.Medium:
                        Difficulty = Medium;
                        break;
                    case DiffLvl.Hard:
                        Difficulty = Hard;
                        break;
                    default:
                        break;
                }
            }
        }



        void Start()
        {
            // Defaults to 0.5 at startup, which the level getter reports as Medium.
            Difficulty = Medium;
            DebugConsole.RegisterRemoteCommand("difficulty", ChangeDifficultyFromConsole);
        }

        protected override void OnDestroy()
        {
            DebugConsole.UnRegisterRemoteCommand("difficulty");
            base.OnDestroy();
        }

        /// <summary>
        /// With no controller, the args go unchanged to DebugManager.RemoteCommand. Otherwise
        /// args[1] is parsed as the new value: "difficulty 0.8" sets 0.8, which reads as Hard. A
        /// missing argument or an unparsable one throws, and the catch logs it and answers "nope".
        /// </summary>
        object ChangeDifficultyFromConsole(string[] args, HeroMasterController controller = null)
        {
            if (controller == null)
            {
                return DebugManager.RemoteCommand(args);
            }
            try
            {
                Difficulty = float.Parse(args[1]);
                return "Difficulty changed to " + Difficulty;
            }
            catch (Exception ex)
            {
                UnityMock.Debug.LogError("[DifficultyManager] Error in parsing console command" + ex);
                return "nope";
            }
        }
    }
}
