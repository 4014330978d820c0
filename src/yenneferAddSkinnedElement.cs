/*
 * On Start, binds this object's SkinnedMeshRenderer to nine bones found under its parent's Root
 * hierarchy. The attached mesh then follows the parent's skeleton.
 */
using UnityEngine;


public class yenneferAddSkinnedElement : MonoBehaviour {

	private Transform[] bonelist;
	private bool foundMesh;

	// Use this for initialization
	void Start () {

		// The array order must match the bone indices in the mesh's weights. A different order
		// moves vertices with the wrong bones. Find returns null for a path that is not present.
		bonelist = new Transform[9];
		bonelist[0] = transform.parent.Find("Root/pelvis/torso/torso2");
		bonelist[1] = transform.parent.Find("Root/pelvis/torso/torso2/l_shoulder");
		bonelist[2] = transform.parent.Find("Root/pelvis/torso/torso2/r_shoulder");
		bonelist[3] = transform.parent.Find("Root/pelvis/torso/torso2/neck");
		bonelist[4] = transform.parent.Find("Root/pelvis/torso/torso2/neck/head");
		bonelist[5] = transform.parent.Find("Root/pelvis");
		bonelist[6] = transform.parent.Find("Root/pelvis/torso");
		bonelist[7] = transform.parent.Find("Root/pelvis/l_thigh");
		bonelist[8] = transform.parent.Find("Root/pelvis/r_thigh");
		 
		this.transform.GetComponent<SkinnedMeshRenderer>().bones = bonelist; 

	}
	
}
