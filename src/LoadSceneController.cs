using UnityEngine;

/// <summary>
/// Sits in the logo scene, the first one, and goes on to the updater scene.
/// </summary>
public class LoadSceneController : MonoBehaviour
{
    public const string logoScene = "logo";
    public const string updaterScene = "updater";

    void Start()
    {
        Application.LoadLevel(updaterScene);
    }
}
