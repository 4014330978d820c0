/*
 * Keeps the object facing lookAtTarget each frame, in edit mode too, and draws a fixed label at
 * the screen's top-left.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAtTarget : MonoBehaviour
{
	public Transform lookAtTarget;
	
	void OnGUI()
	{
		GUI.Label(new Rect(0, 0, 100, 50), "LABEL");
	}
	
	void Update()
	{
		if (lookAtTarget)
		{
			transform.LookAt(lookAtTarget.position);
		}
	}
}
