/// <summary>
/// Store kinds; Default is 0 and Test is last at 5.
/// </summary>
public enum Store
{
    Default,
    GooglePlayStore,
    AppleStore,
    WindowsPhoneStore,
    InGameStore,
    Test
}
