/*
 * Click handlers for share buttons; each asks the persistent SocialManager instance to share the
 * configured sharingSubject, one on Facebook and the other on Twitter.
 */
using UnityEngine;

public class ShareButtons : MonoBehaviour
{
    public SharingSubject sharingSubject;

    public void OnFacebookShareClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Facebook, sharingSubject);
    }

    public void OnTwitterShareClick(dfControl control, dfMouseEventArgs mouseEvent)
    {
        PersistentSingleton<SocialManager>.instance.Share(SharingPlatform.Twitter, sharingSubject);
    }
}
