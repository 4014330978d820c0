using UnityEngine;

/// <summary>
/// This was first hacked version of CustomCamera script, which is used for 
/// rendering path in game view (good basic use of CameraShaderReplacement + complex PostProcess).
/// You can use as reference for effects like grass trampling and more.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraPathCapture : MonoBehaviour
{
    public RenderTexture[] renderTextures;

    public string
        globalPropertyNameForRenderTex = "_TextureToAdd", //name for global property
        // Helper names(In the future can be applied)
        pathCapturePropertyName = "_PathCaptureTex",
        pathCapturePropertyNamePosInfo = "_PathCaptureParams";

    private Vector3 leftBot, rightTop;
    private Camera cam;

    public float overHeightMapFeetLimit = 0.5f;
    
    private Texture2D heightMap;

	// Use this for initialization
	private void Start () 
    {
        cam = camera;
        // The camera's viewport corners give the world rectangle the captured path texture covers;
        // shaders get origin x/z and width/depth.
        leftBot = cam.ViewportToWorldPoint(Vector3.zero);
        rightTop = cam.ViewportToWorldPoint(Vector3.one);
        Shader.SetGlobalVector(pathCapturePropertyNamePosInfo, new Vector4(leftBot.x, leftBot.z, rightTop.x - leftBot.x, rightTop.z - leftBot.z));
        // The first render texture is bound as the path texture before any frame has been
        // captured.
        Shader.SetGlobalTexture(pathCapturePropertyName, renderTextures[0]);
        
        CameraPostprocess cp = gameObject.AddComponent<CameraPostprocess>();
        cp.mat = new Material(Shader.Find("Galmetec/FXSpecial/AddTexturePPOverlayColor"));
        // Overlay alpha of one step in 8 bits, so each frame the path fades by one step.
        cp.mat.SetColor("_Overlay", new Color(0, 0, 0, 0.003921569f));              // 1/255 in binary for 255/1 is vec4(1)

        CameraShaderReplacement csr = gameObject.AddComponent<CameraShaderReplacement>();
        // Only shaders carrying the ReplacementType tag are drawn by this camera, using the path
        // replacement shader.
        csr.shaderToReplace = Shader.Find("Galmetec/Replacement/ReplacementToRenderPath");
        csr.tagToReplace = "ReplacementType";
        
        Shader.SetGlobalFloat("_OverHeightMapFeetLimit", overHeightMapFeetLimit);
        
        // The height map goes to shaders as a 256x256 texture, with world origin and size and min
        // height and range so shaders can map heights back.
        heightMap = HeightMap.SaveMapToTexture(256, 256, TextureFormat.RGB24, false);
        Shader.SetGlobalTexture("_HeightMap", heightMap);
        Shader.SetGlobalVector("_HeightMapPosParams", new Vector4(HeightMap.LeftBot.x, HeightMap.LeftBot.y, HeightMap.MapSize.x, HeightMap.MapSize.y));
        Shader.SetGlobalVector("_HeightMapMinRangeY", new Vector4(HeightMap.MinH, HeightMap.MaxH - HeightMap.MinH, 0, 0));
        
        // Added last so the render textures and global name are already chosen when it starts
        // swapping targets.
        CameraRenderTargetSwapAndSet crts = gameObject.AddComponent<CameraRenderTargetSwapAndSet>();
        crts.renderTextures = renderTextures;
        crts.globalPropertyTexName = globalPropertyNameForRenderTex;
	}
}
