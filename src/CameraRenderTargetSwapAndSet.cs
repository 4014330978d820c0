using UnityEngine;

/// <summary>
/// This script only update GlobalProperty of RenderTargets which is renederTextures
/// </summary>
public class CameraRenderTargetSwapAndSet : MonoBehaviour 
{
    public RenderTexture[] renderTextures;
    public string globalPropertyTexName;
    
    private int lastTexId = 0;
    
    private Camera cam;

    void Start()
    {
        cam = camera;
    }

	// Update is called once per frame
    void Update()
    {
        // Publishes the texture rendered last, then renders into the next one, so shaders read
        // last frame's result while this frame writes elsewhere; at least two textures are needed
        // to avoid reading the target.
        Shader.SetGlobalTexture(globalPropertyTexName, renderTextures[lastTexId]);
        // Cycles through the textures; an empty array gives a division by zero.
        lastTexId = (lastTexId + 1) % renderTextures.Length; 
        cam.targetTexture = renderTextures[lastTexId];
    }
}
