/*
 * Keeps the attached control's height tied to its width every frame, preserving the originalWidth
 * by originalHeight aspect.
 */
using UnityEngine;

public class ScaleProportionally : MonoBehaviour {
	private dfControl control;
	
	public float originalWidth;
	public float originalHeight;
	
	void Awake() {
		control = GetComponent<dfControl>();
	}
	
	void Update() {
		// For example, a 400 by 300 original at width 200 gives height 150; originalWidth must be
		// nonzero.
		control.Height = this.originalHeight * control.Width / this.originalWidth;
	}
}
