using System;

/// <summary>
/// Game mode type. Setups the way each match differ.
/// </summary>
[Flags]
public enum GameMode : byte
{
    /// <summary>
    /// Main mode. Each team has it's base. Destroy enemy base and win the game.
    /// </summary>
    Classic = 1,

    /// <summary>
    /// Respawn every 50s. Your score is your total kills amount.
    /// </summary>
    DeathMatch = 2,

    /// <summary>
    /// Each team has a bunch of mines. The more you have - the stronger enemy creeps become.
    /// </summary>
    CaptureTheFlag = 4,

    /// <summary>
    /// Command your hero around your base to protect it from enemy invasion.
    /// </summary>
    BattleArena = 8,

    /// <summary>
    /// Command your hero around the mystical mountains to collect brawler totems.
    /// </summary>
    Brawler = 16,

    /// <summary>
    /// Learn how to play the game.
    /// </summary>
    Tutorial = 32,

    /// <summary>
    /// Combines flags: 2 | 1 gives 3, so BossMode also tests true for Classic and DeathMatch.
    /// </summary>
    BossMode = GameMode.DeathMatch | GameMode.Classic,
    /// <summary>
    /// 4 | 1 gives 5; compare whole values to tell it from plain Classic or CaptureTheFlag.
    /// </summary>
    ConquestPoint = GameMode.CaptureTheFlag | GameMode.Classic
}
