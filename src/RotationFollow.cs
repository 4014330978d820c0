/*
 * Each frame, turns this object toward the target's Euler angles scaled per axis by
 * eulerRotFactor, blending by step; the defaults copy only yaw, with no smoothing.
 */
using UnityEngine;

public class RotationFollow : MonoBehaviour
{
	public Transform target;
	Transform trans;
	public Vector3 eulerRotFactor = Vector3.up;
	public float step = 1f;
	
	void Awake()
	{
		trans = transform;
	}
	
	void Update()
	{
		if(target == null) return;
		Vector3 euler = MulVec(target.rotation.eulerAngles, eulerRotFactor);
		// Shift the target yaw by 360 so the lerp takes the short way: current 350 and target 10
		// make target 370.
		if(euler.y - trans.rotation.eulerAngles.y > 180f) euler.y -= 360f;
		else if(trans.rotation.eulerAngles.y - euler.y > 180f) euler.y += 360f;
		Vector3 eulerCurrent = Vector3.Lerp(trans.rotation.eulerAngles, euler, step);
		trans.rotation = Quaternion.Euler(eulerCurrent);
	}
	
	Vector3 MulVec(Vector3 v1, Vector3 v2)
	{
		return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
	}
}
