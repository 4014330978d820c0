/*
 * Builds a GameObject that renders chosen GUI sprites through a replacement-shader camera into a
 * small offscreen texture, for use as a selection shadow. CreateGUISelection makes the shared
 * transparent 4x4 texture once, adds this component and runs Init. Init sets up a
 * CameraShaderReplacementSpawner, gives it a render target, spawns the camera for the GUI camera
 * and clones each sprite with a selection material. OnDestroy removes the clones and the target
 * texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUISelectiveShadowRenderer : MonoBehaviour
{
    private GameObject replacementObject;
    private List<GameObject> spriteDuplicates;
    private Camera renderCam;

    public Camera RenderCam { get { return renderCam; } }
    public RenderTexture RenderTex { get { return renderCam.targetTexture; } }

    /// <summary>
    /// Created on first use and shared by every instance; nothing here destroys it.
    /// </summary>
    private static Texture2D alphedTexture;
    public static GUISelectiveShadowRenderer CreateGUISelection(List<dfTextureSprite> sprites, Camera guiCamera)
    {
				if(alphedTexture == null)
				{

						alphedTexture = new Texture2D(4,4,TextureFormat.ARGB32,false);
						
						for(int i = 0; i < 4; ++i)
								for(int t = 0; t < 4; ++t)
										alphedTexture.SetPixel(i,t,Color.clear);
								
						alphedTexture.Apply();
						
				}
		
        GameObject result = new GameObject("GUISelectionShadow");

        GUISelectiveShadowRenderer selection = result.AddComponent<GUISelectiveShadowRenderer>();

        selection.Init(sprites, guiCamera);

        return selection;
    }

    private void Init(List<dfTextureSprite> sprites, Camera guiCamera)
    {
        CameraShaderReplacementSpawner scp = gameObject.AddComponent<CameraShaderReplacementSpawner>();
        scp.tagToReplace = "ReplacementType";
        scp.shaderToReplace = Shader.Find("Galmetec/Replacement/ReplacementGUIToWhiteAlphed");

        int shadowResolution =	256;
        float screenAspect = ((float) Screen.width) / ((float) Screen.height);

        // Width is fixed at 256 and height follows the screen aspect: 1920x1080 gives 256 by
        // floor(256 / 1.778) = 144.
        scp.renderTarget = new RenderTexture(shadowResolution, Mathf.FloorToInt(shadowResolution / screenAspect), 16, RenderTextureFormat.RGB565);

		if(alphedTexture)
		{
				// When the GUI camera does not clear colour, the target is first filled from the
				// transparent texture so it starts from known contents.
				if(guiCamera.clearFlags == CameraClearFlags.Depth || guiCamera.clearFlags == CameraClearFlags.Nothing)
				{
						Graphics.Blit(alphedTexture, scp.renderTarget);
				}
		}
		
        replacementObject = scp.SpawnForCamera(guiCamera);
        // Raising depth slightly makes the spawned camera render just after the GUI camera.
        replacementObject.camera.depth += 0.01f;

        renderCam = replacementObject.camera;

        transform.parent = guiCamera.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        replacementObject.transform.parent = transform;

        if (sprites != null)
        {
            spriteDuplicates = new List<GameObject>();
            foreach (dfTextureSprite sprite in sprites)
            {
                dfTextureSprite spriteDuplicate = (dfTextureSprite)Instantiate(sprite, sprite.transform.position, sprite.transform.rotation);
                spriteDuplicate.transform.parent = sprite.transform.parent;
                spriteDuplicate.Material = new Material(Shader.Find("Galmetec/Replacement/ReplacedGUIToSelection"));
                spriteDuplicates.Add(spriteDuplicate.gameObject);
            }
        }
    }

    private void OnDestroy()
    {
        if (spriteDuplicates != null)
        {
            foreach (GameObject sd in spriteDuplicates)
            {
                if (sd)
                {
                    Destroy(sd);
                }
            }
        }
        
				if(renderCam != null && renderCam.targetTexture != null)
				Destroy(renderCam.targetTexture);
    }
}
