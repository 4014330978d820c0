/// <summary>
/// Int-backed layout types numbered 0 to 5; iPhone4 is the default.
/// </summary>
public enum LayoutType : int
{
    iPhone4,
    iPhone5,
    iPad2,
    iPad3,
    Android,
    WebPlayer
}
