/// <summary>
/// Sharing subjects Rewards, Scores or Profile; Rewards is the zero default.
/// </summary>
public enum SharingSubject
{
    Rewards,
    Scores,
    Profile
}
