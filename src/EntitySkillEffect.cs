/// <summary>
/// Skill effect kinds; None is 0, so an unset value reads as None.
/// </summary>
public enum EntitySkillEffect
{
    None,
    Teleport,
    Slide,
    Push,
}
