/*
 * Each frame moves this object to the camera's x and z plus selectOffset, keeping its own height
 * and making sure its renderer is on. Here, selectOffset.y offsets the z axis.
 */
using UnityEngine;

public class Selector : MonoBehaviour {

	public Vector2 selectOffset;
	[HideInInspector]
	public Transform trans;
	[HideInInspector]
	public Renderer rend;
	[HideInInspector]
	public Transform followTrans;

	void Start(){
		rend=renderer;
		trans=transform;
		followTrans=Singleton<CameraController>.instance.trans;
	}

	void Update () {
		trans.position=new Vector3(followTrans.position.x+selectOffset.x,trans.position.y,followTrans.position.z+selectOffset.y);
		if(!rend.enabled) rend.enabled=true;
	}
}
