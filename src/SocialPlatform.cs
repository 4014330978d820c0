/// <summary>
/// Social platforms; None is 0 and therefore the default when unset.
/// </summary>
public enum SocialPlatform
{
	None,
	GameCenter,
	GooglePlayGameServices
}
