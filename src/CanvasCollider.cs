/*
 * Resizes and moves this object to fit the screen's aspect ratio while the assigned canvas control
 * is visible. It recomputes only when the ratio changes.
 */
using UnityEngine;

public class CanvasCollider : MonoBehaviour {
	public dfControl canvas;
	private Transform trans;
	/// <summary>
	/// Starts at -1, which no positive ratio equals, so the first visible frame applies a scale.
	/// </summary>
	private float currentWidth = -1;
	
	void Awake() {
		this.trans = transform;
	}
	
	void Update() {
		if (!this.canvas || !this.canvas.IsVisible) return;
		
		// Width in units where the screen height is 2; for example, 1920x1080 gives 3.556.
		var newWidth = 2f * Screen.width / Screen.height;
		
		if (this.currentWidth == newWidth) return;
		
		this.trans.localScale = new Vector3(newWidth, newWidth, this.trans.localScale.z);
		// Places the left edge at x 0. For 3.556 the position is (1.778, -0.222).
		this.trans.localPosition = new Vector3(newWidth / 2, -1 + (newWidth - 2) / 2, this.trans.localPosition.z);
		
		this.currentWidth = newWidth;
	}
}
