/// <summary>
/// Quest kinds with NONE explicitly 0. The rest follow implicitly from 1 (BountyHunting), so
/// inserting a member renumbers every later one.
/// </summary>
public enum QuestType
{
    NONE = 0,
    BountyHunting,
    TicketCapture,
    BattleArena,
    ShowStoryTut,
    InterfaceBasicsTut,
    GotoTut,
    ConquestTut,
    InitTut,
    LookAtEnemyHeroTut,
    AutoAttackTut,
    UseSkillTut,
    UseItemTut,
    LeverTut,
    ConquestBattleTut,
    KillPlayerBySkillTut,
    GotoWithAlliesTut,
    DecraseAlliesDmgTut,
    CaptureTower,
    DeathMatch,
    SynchroRespawn,
    PowerUps,
    CaptureTheFlag,
    MinesQuest
}
