/// <summary>
/// Two bar background kinds; Regular, being 0, is the default value.
/// </summary>
public enum BarBGType
{
    Regular,
    Effect
}
