/// <summary>
/// Two bonus kinds, Share and Ad; Share is the zero default.
/// </summary>
public enum BonusType
{
    Share,
    Ad
}
