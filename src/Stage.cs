/// <summary>
/// Three stages DEV, STABLE and PRODUCTION; DEV is the zero default.
/// </summary>
public enum Stage
{
    DEV,
    STABLE,
    PRODUCTION
}
