using UnityEngine;

/// <summary>
/// Identity of this build, set on the BuildInfo prefab that is loaded from Resources.
/// </summary>
public class BuildInfo : Singleton<BuildInfo>
{
    public string version;
    public string branch;
    public int time;
    public Stage stage;
    public bool isForTV;

    /// <summary>
    /// The version, then '#' and what tells builds of that version apart; players' versions are
    /// compared only up to the '#'.
    /// </summary>
    public string FullVersion
    {
        get { return version + "#" + branch + "." + time; }
    }
}
