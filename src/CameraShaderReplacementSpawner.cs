using UnityEngine;

/// <summary>
/// This is script to generate camera replacements separately as objects, which can be easily used, for example in synch with animation.
/// </summary>
public class CameraShaderReplacementSpawner : MonoBehaviour 
{    
    public Shader shaderToReplace;
    public RenderTexture renderTarget;
    public string tagToReplace = "RenderType";
    public bool renderToDepthTexture;
    
    /// <summary>
    /// Creates a child camera copying cam's settings, rendering the replacement into renderTarget
    /// and following cam's transform.
    /// </summary>
    public GameObject SpawnForCamera(Camera cam)
    {
        var go = new GameObject(cam.name + "_Replacement_" + tagToReplace);
        var c = go.AddComponent<Camera>();        
        // CopyFrom runs before targetTexture is set, since it would overwrite it.
        c.CopyFrom(cam);
        c.targetTexture = renderTarget;
        go.transform.parent = cam.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        var csr = go.AddComponent<CameraShaderReplacement>();
        csr.shaderToReplace = shaderToReplace;
        csr.tagToReplace = tagToReplace;
        csr.renderToDepthTexture = renderToDepthTexture;
        return go;
    }
}
