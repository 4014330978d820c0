/// <summary>
/// The names of the first scenes: the logo scene, the first one, and the updater scene it goes on to.
/// </summary>
public static class LoadSceneController
{
    public const string logoScene = "logo";
    public const string updaterScene = "updater";
}
