using UnityEngine;

/// <summary>
/// This is camera replacement shader with ability to use different shaders by specifying different tags
/// </summary>
public class CameraShaderReplacement : MonoBehaviour 
{
    public Shader shaderToReplace;
    public string tagToReplace = "RenderType";
    public bool renderToDepthTexture;

    // Use this for initialization
    private void Start () 
    {
        if (renderToDepthTexture)
            camera.depthTextureMode = DepthTextureMode.Depth;
        Reset();
    }

    public void Reset()
    {
        // Renders objects whose shader has tagToReplace using the matching tag from
        // shaderToReplace; objects without the tag are not drawn.
        camera.SetReplacementShader(shaderToReplace, tagToReplace);
    }

    public void Clear()
    {
        // Null shader turns replacement off so the camera renders normally.
        camera.SetReplacementShader(null, string.Empty);
    }
}
