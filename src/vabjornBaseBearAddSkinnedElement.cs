/*
 * Assigns bones from the parent's Root/Hips skeleton to a SkinnedMeshRenderer on this object, then
 * removes itself. The object's name picks the layout: exactly lookForName gets 23 bones covering
 * hips, spine, head with jaw, both arms down to the hands, both legs and two hair bones; any other
 * name gets 11 upper-body bones starting at Spine2. The array order is the mesh's bone index
 * order, so each branch must stay paired with the mesh built for it.
 */
using UnityEngine;

public class vabjornBaseBearAddSkinnedElement : MonoBehaviour
{
    private Transform[] bonelist;
    /// <summary>
    /// Matches only an instantiated copy, whose name Unity suffixes with (Clone).
    /// </summary>
    private string lookForName = "Add_VabjornBear_lobby(Clone)";

    // Use this for initialization
    void Start()
    {
        if (string.Compare(this.transform.gameObject.name, lookForName) == 0)
        {
            // The hierarchy nests Spine2 under Spine and Spine1 under Spine2; paths must follow
            // the actual parent chain, not the numbering.
            bonelist = new Transform[23];
            bonelist[00] = this.transform.parent.Find("Root/Hips");
            bonelist[01] = this.transform.parent.Find("Root/Hips/Spine");
            bonelist[02] = this.transform.parent.Find("Root/Hips/Spine/Spine2");
            bonelist[03] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1");
            bonelist[04] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck");
            bonelist[05] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck/Head");
            bonelist[06] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck/Head/Jaw");
            bonelist[07] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder");
            bonelist[08] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm");
            bonelist[09] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm/left_foreArm");
            bonelist[10] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm/left_foreArm/left_hand");
            bonelist[11] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder");
            bonelist[12] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder/right_arm");
            bonelist[13] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder/right_arm/right_foreArm");
            bonelist[14] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder/right_arm/right_foreArm/right_hand");
            bonelist[15] = this.transform.parent.Find("Root/Hips/left_upLeg");
            bonelist[16] = this.transform.parent.Find("Root/Hips/left_upLeg/left_Leg");
            bonelist[17] = this.transform.parent.Find("Root/Hips/left_upLeg/left_Leg/left_foot");
            bonelist[18] = this.transform.parent.Find("Root/Hips/right_upLeg");
            bonelist[19] = this.transform.parent.Find("Root/Hips/right_upLeg/right_Leg");
            bonelist[20] = this.transform.parent.Find("Root/Hips/right_upLeg/right_Leg/right_foot");
            // Hair bones come last, after the legs, though they sit under Neck; array position,
            // not hierarchy, is what the mesh's bone weights index.
            bonelist[21] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck/hair1");
            bonelist[22] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck/hair1/hair2");
        }
        else
        {
            // This layout has no Hips, Spine, Head, right_hand or leg bones, so a mesh using it
            // can only be weighted to these 11 transforms.
            bonelist = new Transform[11];
            bonelist[00] = this.transform.parent.Find("Root/Hips/Spine/Spine2");
            bonelist[01] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1");
            bonelist[02] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck");
            bonelist[03] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/Neck/hair1");
            bonelist[04] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder");
            bonelist[05] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm");
            bonelist[06] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm/left_foreArm");
            bonelist[07] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/left_shoulder/left_arm/left_foreArm/left_hand");
            bonelist[08] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder");
            bonelist[09] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder/right_arm");
            bonelist[10] = this.transform.parent.Find("Root/Hips/Spine/Spine2/Spine1/right_shoulder/right_arm/right_foreArm");
        }
        // Runs once: the bones are set, then this component is destroyed.
        this.transform.GetComponent<SkinnedMeshRenderer>().bones = bonelist;
        Destroy(this);
    }
}
