/*
 * Creates a GameObject that highlights chosen GUI sprites by rendering the GUI camera's view again
 * with an enlarging replacement shader. The spawned camera follows the GUI camera as a child of
 * this object. Each sprite gets a clone under the same parent with a selection material, and
 * OnDestroy removes those clones.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIShaderBasedSelection : MonoBehaviour
{
    private GameObject replacementObject;
    private List<GameObject> spriteDuplicates;

    public static GUIShaderBasedSelection CreateGUISelection(List<dfTextureSprite> sprites, Camera guiCamera)
    {
        GameObject result = new GameObject("GUISelection");

        GUIShaderBasedSelection selection = result.AddComponent<GUIShaderBasedSelection>();

        selection.Init(sprites, guiCamera);

        return selection;
    }

    private void Init(List<dfTextureSprite> sprites, Camera guiCamera)
    {
        CameraShaderReplacementSpawner scp = gameObject.AddComponent<CameraShaderReplacementSpawner>();
        scp.tagToReplace = "ReplacementType";
        scp.shaderToReplace = Shader.Find("Galmetec/Replacement/ReplacementGUIToEnlarge");
        replacementObject = scp.SpawnForCamera(guiCamera);

        // A slightly higher depth makes the replacement camera draw just after the GUI camera.
        replacementObject.camera.depth += 0.01f;

        transform.parent = guiCamera.transform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;

        replacementObject.transform.parent = transform;

        if (sprites != null)
        {
            spriteDuplicates = new List<GameObject>();
            foreach (dfTextureSprite sprite in sprites)
            {
                // Clones keep the source's world position, rotation and parent, so they overlay
                // the originals.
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
                // Unity objects test false once destroyed, so clones already removed elsewhere are
                // skipped.
                if (sd)
                {
                    Destroy(sd);
                }
            }
        }
    }
}
