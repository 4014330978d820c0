/// <summary>
/// Announcer event codes numbered implicitly from 0, so TOWER_UNDER_ATTACK is the default, and
/// reordering changes each member's value.
/// </summary>
public enum AnnouncerAudioEventCode
{
    TOWER_UNDER_ATTACK,
    COMMANDER_UNDER_ATTACK,
    SHOP_UNDER_ATTACK,
    VICTORY,
    DEFEAT,
    CONQUEST_LOCKED,
    CONQUEST_UNLOCKED,
    KEYRAN_FALLEN,
    BATTLE_10SEC,
    BATTLE_START,
    FIRST_BLOOD
}
