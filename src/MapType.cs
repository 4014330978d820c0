/// <summary>
/// Three map layouts; Map3x3 is 0 and therefore the default.
/// </summary>
public enum MapType
{
    Map3x3,
    Map5x5,
    Map3xEnv
}
