/*
 * Hides its dfControl at Start unless its platform equals SocialManager's CurrentPlatform; this is
 * checked only once.
 */
using UnityEngine;

public class UISocialDependant : MonoBehaviour
{
    public SocialPlatform platform;

    #region Unity
    private void Start()
	{
        if (platform != PersistentSingleton<SocialManager>.instance.CurrentPlatform)
        {
            GetComponent<dfControl>().Hide();
        }
	}
    #endregion
}
