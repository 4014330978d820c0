/*
 * Copies the bone array of this object's SkinnedMeshRenderer into a public field when Start runs.
 */
using UnityEngine;

public class AddSkinnedElementTest : MonoBehaviour
{
    public Transform[] bonelist;
    // Use this for initialization
    void Start()
    {
        bonelist = this.transform.GetComponent<SkinnedMeshRenderer>().bones;

    }
}
