using UnityEngine;

/// <summary>
/// How good a bot is: a level from 0 (easiest) to 1 (hardest), seen as three steps.
/// </summary>
public class BotDifficulty
{
    public enum DiffLvl
    {
        Easy,
        Medium,
        Hard
    }

    public BotDifficulty(float level)
    {
        Level = level;
    }

    private float level;
    public float Level
    {
        get { return level; }
        set { level = Mathf.Clamp01(value); }
    }

    public DiffLvl DifficultyLevel
    {
        get { return level < 1f / 3f ? DiffLvl.Easy : (level < 2f / 3f ? DiffLvl.Medium : DiffLvl.Hard); }
        set { Level = value == DiffLvl.Easy ? 0f : (value == DiffLvl.Medium ? 0.5f : 1f); }
    }
}
