/// <summary>
/// Two sharing targets; Facebook is 0 and therefore the default.
/// </summary>
public enum SharingPlatform
{
    Facebook,
    Twitter
}
