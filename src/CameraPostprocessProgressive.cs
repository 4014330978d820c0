/*
 * Full-screen image effect that blits the camera image through a material. It drives the
 * material's _Progress value from 0 up to 1 and back to 0 over lifeTime seconds, then removes this
 * component.
 */
using UnityEngine;

public class CameraPostprocessProgressive : MonoBehaviour {
	public Material mat;

	// 0.0f, - no fading
	// 0.0f, - no fading
	public float fadeInTime = 1;
	public float fadeOutTime = 1;

	public bool renderToDepth;

	public float lifeTime;

	private float awakeTime;
	private float progress;	

	public CameraPostprocessProgressive () {}

	void Awake () {
		awakeTime = Time.time;
	}

	// Use this for initialization
	void Start () {
		if (renderToDepth)
			camera.depthTextureMode = DepthTextureMode.Depth;
	}
	
	// Update is called once per frame
	void Update () {
		float deadTime = awakeTime + this.lifeTime;
		if (deadTime < Time.time) {
			// Destroy(this) removes only this component. The camera and its GameObject stay.
			Destroy (this);
			return;
		}

		// This local shadows the field and holds the elapsed time. With lifeTime 3, fadeIn 1 and
		// fadeOut 1, progress is 0.5 at 0.5 s, 1 at 1.5 s and 0.5 at 2.5 s.
		float lifeTime = Time.time - awakeTime;
		if ( lifeTime < fadeInTime ) {
			progress = lifeTime/fadeInTime;
		} else if ( lifeTime < this.lifeTime - fadeOutTime) {
			progress = 1;
		} else {
			progress = (this.lifeTime - lifeTime) / fadeOutTime;
		}

		mat.SetFloat("_Progress", progress);
	}

	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		Graphics.Blit (source, destination, mat);
	}
}
