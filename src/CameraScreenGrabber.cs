/*
 * Renders each registered camera into a render texture and copies a fractional sub-rectangle of it
 * into a new Texture2D, returning one texture per camera in list order. Four parallel lists,
 * indexed alike, hold each camera, its rectangle offset, its rectangle size (both as fractions of
 * the camera's pixel size) and whether particle and trail renderers are hidden during its render.
 * Awake pads the per-camera lists to the camera count, and AddCamToGrab appends to all four
 * together, so Grab and the gizmo drawing can index them by the same i.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraScreenGrabber : MonoBehaviour
{
	public List<Camera> camsToGrab = new List<Camera>();
	public List<Vector2> camXY = new List<Vector2>();
	public List<Vector2> camWH = new List<Vector2>();
	public List<bool> disableAllParticlesOnGrab = new List<bool>();
	public TextureFormat format = TextureFormat.ARGB32;
	public FilterMode filerMode;
	public bool mipmapping = false;
	public TextureWrapMode wrapMode;
	public Texture2D alphaTexture;



	void Awake()
	{
		// Cameras set in the Inspector without matching entries get defaults: offset zero, size
		// one (the whole frame) and no particle hiding.
		for (int a = 0; a < camsToGrab.Count; a++)
		{
			if (camXY.Count <= a)
				camXY.Add(Vector2.zero);
			if (camWH.Count <= a)
				camWH.Add(Vector2.one);
			if (disableAllParticlesOnGrab.Count <= a)
				disableAllParticlesOnGrab.Add(false);
		}
	}

	public void AddCamToGrab(Camera cam, Vector2 xy, Vector2 wh, bool disableParticlesOnGrab = false) {
		if (camXY == null) {
			camXY = new List<Vector2>();
		}
		if (camWH == null) {
			camWH = new List<Vector2>();
		}
		if (camsToGrab == null) {
			camsToGrab = new List<Camera>();
		}
		if (disableAllParticlesOnGrab == null) {
			disableAllParticlesOnGrab = new List<bool>();
		}
		camsToGrab.Add(cam);
		camXY.Add(xy);
		camWH.Add(wh);
		disableAllParticlesOnGrab.Add(disableParticlesOnGrab);
	}

	public List<Texture2D> Grab(bool disableAfterGrab)
	{
		List<Texture2D> returnTextures = new List<Texture2D> ();
		for (int i=0;i<camsToGrab.Count;i++)
		{
			// A disabled camera is not rendered; its slot gets a 1x1 fully transparent white
			// texture so the returned list stays aligned with camsToGrab.
			if (camsToGrab[i].enabled) {
				returnTextures.Add(GrabFromCamera(camsToGrab[i], camXY[i], camWH[i], disableAllParticlesOnGrab[i]));
				// With disableAfterGrab true, the camera's GameObject is deactivated after its
				// grab; otherwise it is set active.
				camsToGrab[i].gameObject.SetActive(!disableAfterGrab);
			} else {
				Texture2D emptyTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				emptyTexture.wrapMode = TextureWrapMode.Clamp;
				emptyTexture.SetPixel(0,0,new Color(1,1,1,0));
				emptyTexture.Apply();
				returnTextures.Add(emptyTexture);
			}
		}
		return returnTextures;
	}

	Texture2D GrabFromCamera(Camera cam, Vector2 camXY, Vector2 camWH, bool disableAllParticlesOnGrab)
	{

		List<Renderer> disabledRenderers = null;

		// Only renderers enabled at this point are switched off and recorded, so the restore step
		// re-enables just those and leaves any that were already off alone.
		if (disableAllParticlesOnGrab)
		{
			disabledRenderers = new List<Renderer>();
			ParticleSystemRenderer[] renderers = (ParticleSystemRenderer[])FindObjectsOfType(typeof(ParticleSystemRenderer));
			foreach (ParticleSystemRenderer renderer in renderers) {
				if (renderer.enabled) {
					renderer.enabled = false;
					disabledRenderers.Add(renderer);
				}
			}
			TrailRenderer[] trailRenderers = (TrailRenderer[])FindObjectsOfType(typeof(TrailRenderer));
			foreach (TrailRenderer renderer in trailRenderers) {
				if (renderer.enabled) {
					renderer.enabled = false;
					disabledRenderers.Add(renderer);
				}
			}
		}

		
		RenderTexture oldRT = cam.targetTexture;
		// A camera that already targets a render texture is rendered into it; otherwise a
		// temporary one of the camera's pixel size with a 24-bit depth buffer is made here and
		// destroyed after the read.
		RenderTexture renderTexture = oldRT != null ? oldRT : new RenderTexture((int)cam.pixelWidth, (int)cam.pixelHeight, 24, RenderTextureFormat.ARGB32);
		if (alphaTexture)
		{
			// A camera that clears only depth or nothing keeps whatever colour is already in the
			// target, so alphaTexture is blitted in first to act as its background.
			if (cam.clearFlags == CameraClearFlags.Depth || cam.clearFlags == CameraClearFlags.Nothing)
			{
				Graphics.Blit(alphaTexture, renderTexture);
			}
		}	
		cam.targetTexture = renderTexture;
		// ReadPixels reads from RenderTexture.active, so the target must be made active before the
		// read below.
		RenderTexture.active = renderTexture;
		cam.Render();

		
		// For a 1920x1080 target with camWH (0.5, 0.5) and camXY (0.5, 0), this reads a 960x540
		// block starting at pixel (960, 0).
		int xFromPx = Mathf.FloorToInt(renderTexture.width * camWH.x);
		int yFromPx = Mathf.FloorToInt(renderTexture.height * camWH.y);
		Texture2D grabbedTexture = new Texture2D(xFromPx, yFromPx, format, mipmapping);
		Rect rect = new Rect(renderTexture.width * camXY.x,renderTexture.height * camXY.y,xFromPx,yFromPx);
		grabbedTexture.name = "Grabbed texture";
		grabbedTexture.ReadPixels(rect, 0, 0);

		grabbedTexture.wrapMode = wrapMode;
		grabbedTexture.filterMode = filerMode;
		grabbedTexture.Apply();

		// Restores the camera's own target and clears the active texture before a temporary target
		// is destroyed.
		RenderTexture.active = null;
		cam.targetTexture = oldRT;
		if (oldRT != renderTexture) {
			DestroyImmediate(renderTexture);
		}
		
		if (disabledRenderers !=  null)
		{
			foreach (Renderer renderer in disabledRenderers) {
				renderer.enabled = true;
			}
		}
		return grabbedTexture;
	
	}

	

	void OnDrawGizmosSelected()
	{
		Color[] gizmoColors = new Color[] { Color.blue, Color.cyan, Color.green, Color.magenta, Color.red, Color.white, Color.yellow };
		for (int i=0;i<camsToGrab.Count;i++)
		{
			Camera cam = camsToGrab[i];
			Vector2 offset = camXY[i];
			Vector2 size = camWH[i];

			// Colours cycle through seven entries, so camera 7 reuses camera 0's blue.
			Gizmos.color = gizmoColors[i%gizmoColors.Length];

			// p1 and p2 are opposite corners of the grab rectangle; the four lines join them
			// through the other two corners.
			Vector3 p1 = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * offset.x, cam.pixelHeight * offset.y, 0));
			Vector3 p2 = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth * (offset.x + size.x), cam.pixelHeight * (offset.y + size.y), 0));
			Gizmos.DrawLine(p1, new Vector3(p2.x, p1.y, p1.z));
			Gizmos.DrawLine(p1, new Vector3(p1.x, p2.y, p1.z));
			Gizmos.DrawLine(p2, new Vector3(p2.x, p1.y, p1.z));
			Gizmos.DrawLine(p2, new Vector3(p1.x, p2.y, p1.z));
		}
	}
}
