/// <summary>
/// Five update platforms; WebPlayer is 0 and therefore the default.
/// </summary>
public enum UpdateTarget
{
    WebPlayer,
    iPhone,
    Android,
    Windows,
    WP8
}
