/// <summary>
/// Six choices for behaviour after a cast; BackToLastTarget is the zero default.
/// </summary>
public enum BehaviourAfterCast
{
    BackToLastTarget,
    AimAssist,
    NoAction,
    DashAssist,
    RestoreAndNoAssist,
    StopAndAssist
}
