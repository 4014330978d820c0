/*
 * Rebinds a SkinnedMeshRenderer on this object to bones of the skeleton under its parent, then
 * removes itself. Start looks up 24 transforms by path under transform.parent, assigns the array
 * to the renderer's bones and destroys this component, so the work happens once per instance.
 */
using UnityEngine;

public class dragonBaneAddSkinnedElement : MonoBehaviour
{
    private Transform[] bonelist;
    // Use this for initialization
    void Start()
    {
        // Array length and order must match the mesh's bind poses: entry N drives the vertices
        // weighted to bone N, so inserting or reordering an entry misassigns skinning.
        bonelist = new Transform[24];
        // Transform.Find returns null for a path that does not exist, and that null then sits in
        // the array at this index.
        bonelist[00] = this.transform.parent.Find("Root/pelvis");
        bonelist[01] = this.transform.parent.Find("Root/pelvis/torso");
        bonelist[02] = this.transform.parent.Find("Root/pelvis/torso/torso2");
        bonelist[03] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck");
        bonelist[04] = this.transform.parent.Find("Root/pelvis/torso/torso2/neck/head");
        bonelist[05] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder");
        bonelist[06] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep");
        bonelist[07] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm");
        bonelist[08] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand");
        bonelist[09] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_index1");
        bonelist[10] = this.transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder/l_bicep/l_forearm/l_hand/l_thumb1");
        bonelist[11] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder");
        bonelist[12] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep");
        bonelist[13] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm");
        bonelist[14] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand");
        bonelist[15] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/r_index1");
        bonelist[16] = this.transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder/r_bicep/r_forearm/r_hand/r_thumb");
        bonelist[17] = this.transform.parent.Find("Root/pelvis/cloth1");
        bonelist[18] = this.transform.parent.Find("Root/pelvis/l_thigh");
        bonelist[19] = this.transform.parent.Find("Root/pelvis/l_thigh/l_shin");
        bonelist[20] = this.transform.parent.Find("Root/pelvis/l_thigh/l_shin/l_foot");
        bonelist[21] = this.transform.parent.Find("Root/pelvis/r_thigh");
        bonelist[22] = this.transform.parent.Find("Root/pelvis/r_thigh/r_shin");
        bonelist[23] = this.transform.parent.Find("Root/pelvis/r_thigh/r_shin/r_foot");
        this.transform.GetComponent<SkinnedMeshRenderer>().bones = bonelist;
        // Destroys only this component, not the GameObject; the assigned bones stay on the
        // renderer.
        Destroy(this);
    }
}
