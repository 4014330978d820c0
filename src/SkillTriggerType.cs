/// <summary>
/// Trigger shapes Line, Area, Triangle and Polygon; Line is the zero default.
/// </summary>
public enum SkillTriggerType
{
    Line,
    Area,
    Triangle,
    Polygon
}
