using UnityEngine;

/// <summary>
/// This script is CameraPostprocess.
/// NEED TO BE ATTACHED to camera
/// </summary>
public class CameraPostprocess : MonoBehaviour 
{
    public Material mat;
    public bool renderToDepth;

    //my cache for camera in this script
    private Camera cam;

	// Use this for initialization
	private void Start () 
    {
        // Post pass that blits the camera image through mat; with renderToDepth it also gives the
        // shader a clip-to-world matrix.
        cam = camera;
        if (renderToDepth)
            cam.depthTextureMode = DepthTextureMode.Depth;
	}

    // called on RenderImage
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Faster with transform matrix from cam to world
        if (renderToDepth)
            mat.SetMatrix("_ClipToWorld", cam.cameraToWorldMatrix * cam.projectionMatrix.inverse);

        Graphics.Blit(source, destination, mat);
    }
}
