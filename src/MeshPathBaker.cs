/*
 * Exposes two transform arrays, then destroys this component on Awake.
 */
using UnityEngine;


public class MeshPathBaker : MonoBehaviour {


	public Transform[] targets;
	public Transform[] waypoints;


	void	Awake () {
		
		Destroy(this);
	}

}
