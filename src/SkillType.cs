/// <summary>
/// Skill kinds; None comes last, so the zero default is TargetShot instead.
/// </summary>
public enum SkillType
{
    TargetShot,
    TargetSupport,
    Area,
    AreaTarget,
    FrontShot,
	LineShot,
	LineShotCutTarget,
    HitEmAll,
    Aura,
    SelfSupport,
    Wall,
    Passive,
    Drawed,
    TargetAny,
    None,
}
