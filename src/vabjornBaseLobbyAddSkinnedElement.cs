/*
 * Binds a SkinnedMeshRenderer on this object to 27 bones found under its parent's Root/pelvis
 * hierarchy, using the same list and order as the name-matched branch of
 * vabjornBaseAddSkinnedElement but with no name check. Unlike those scripts it does not destroy
 * itself and exposes bonelist publicly, so the assigned array stays visible on the component.
 */
using UnityEngine;

public class vabjornBaseLobbyAddSkinnedElement : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes and shows it, but Start overwrites anything set there.
    /// </summary>
    public Transform[] bonelist;

    // Use this for initialization
    void Start()
    {

        // Example of the index contract: entry 4 is the head bone, so vertices whose weights
        // reference bone 4 follow Root/pelvis/torso/torso2/neck/head.
        bonelist = new Transform[27];
        bonelist[00] = this.transform.parent.Find("Root/pelvis");
        bonelist[01] = this.transform.parent.Find("Root/pelvis/torso");
        bonelist[02] = this.transform.parent.Find("Root/pelvis/torso/torso2");
        bonelist[03] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck");
        bonelist[04] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck/head");
        bonelist[05] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck/head/tail1");
        bonelist[06] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck/head/tail1/tail2");
        bonelist[07] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder");
        bonelist[08] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep");
        bonelist[09] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm");
        bonelist[10] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand");
        bonelist[11] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_index1");
        bonelist[12] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_thumb1");
        bonelist[13] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/shoulder_armor");
        bonelist[14] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder");
        bonelist[15] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep");
        bonelist[16] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm");
        bonelist[17] = this.transform.parent.Find("Root/pelvis/l_thigh");
        bonelist[18] = this.transform.parent.Find("Root/pelvis/l_thigh/l_shin");
        bonelist[19] = this.transform.parent.Find("Root/pelvis/l_thigh/l_shin/l_foot");
        bonelist[20] = this.transform.parent.Find("Root/pelvis/r_thigh");
        bonelist[21] = this.transform.parent.Find("Root/pelvis/r_thigh/r_shin");
        bonelist[22] = this.transform.parent.Find("Root/pelvis/r_thigh/r_shin/r_foot");
        bonelist[23] = this.transform.parent.Find("Root/pelvis/l_thigh/l_skirt_back");
        bonelist[24] = this.transform.parent.Find("Root/pelvis/r_thigh/r_skirt_back");
        bonelist[25] = this.transform.parent.Find("Root/pelvis/r_thigh/r_skirt_front");
        bonelist[26] = this.transform.parent.Find("Root/pelvis/l_thigh/l_skirt_front");
        // Assignment happens in Start; other components reading the renderer's bones before then
        // see whatever array it held before.
        this.transform.GetComponent<SkinnedMeshRenderer>().bones = bonelist;
    }
}
