/*
 * Attaches four wing parts to bones of a rig found by path under this object's parent, and keeps
 * those parts active. Start reparents each part to its bone, zeroes its local position and
 * rotation so it sits exactly on the bone, and records it in wings. Update then reactivates, every
 * frame, any part that is inactive in the hierarchy.
 */
using UnityEngine;

public class CorruptedPassive : MonoBehaviour
{
    public Transform l_wing2;
    public Transform l_wing3;
    public Transform r_wing2;
    public Transform r_wing3;

    Transform[] wings;

    // Use this for initialization
    void Start()
    {
        wings = new Transform[4];
        // The paths are relative to the parent, so this object must sit beside a torso2 hierarchy.
        // Transform.Find returns null when a path does not match.
        l_wing2.parent = transform.parent.Find("torso2/l_shoulder/l_wing01/l_wing02");
        l_wing2.localPosition = new Vector3(0, 0, 0);
        l_wing2.localEulerAngles = new Vector3(0, 0, 0);
        wings[0] = l_wing2;

        l_wing3.parent = transform.parent.Find("torso2/l_shoulder/l_wing01/l_wing02/l_wing03");
        l_wing3.localPosition = new Vector3(0, 0, 0);
        l_wing3.localEulerAngles = new Vector3(0, 0, 0);
        wings[1] = l_wing3;


        r_wing2.parent = transform.parent.Find("torso2/r_shoulder/r_wing01/r_wing02");
        r_wing2.localPosition = new Vector3(0, 0, 0);
        r_wing2.localEulerAngles = new Vector3(0, 0, 0);
        wings[2] = r_wing2;

        r_wing3.parent = transform.parent.Find("torso2/r_shoulder/r_wing01/r_wing02/r_wing03");
        r_wing3.localPosition = new Vector3(0, 0, 0);
        r_wing3.localEulerAngles = new Vector3(0, 0, 0);
        wings[3] = r_wing3;
    }

    void Update()
    {
       
        foreach (Transform item in wings)
        {
            // activeInHierarchy is also false when an ancestor is inactive. SetActive(true) sets
            // only the part's own flag.
            if (!item.gameObject.activeInHierarchy)
                item.gameObject.SetActive(true);

        }
       

    }
}
