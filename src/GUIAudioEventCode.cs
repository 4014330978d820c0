/// <summary>
/// GUI sound event codes numbered implicitly upward from 0 (LOW_HP), so inserting a member shifts
/// the numeric value of every later one.
/// </summary>
public enum GUIAudioEventCode
{
    LOW_HP,
    HERO_LEVELUP,
    SKILL_LEVELUP,
    GAME_START,
    GAME_VICTORY,
    GAME_DEFEAT,
    MESSAGE,
    BUTTON_TAP,
    BUTTON_CONFIRM,
    BUTTON_DENY,
    BUTTON_SELECT,
    
    SHOP_PURCHASE,
    HERO_RESURRECT,
    CONSUMABLES_REFILL,
    SALVAGE_ITEM,
    ITEM_PICKUP,
    ITEM_DROP,
    PROFICIENCY_UPGRADE,
    SKILL_CUSTOMIZATION,
    REWARDS_APPEAR,
}
