/*
 * Holds inspector settings only: source textures, a split-count range, steps per split count and
 * an output name.
 */
using UnityEngine;

public class ProgressBarTextureGenerator : MonoBehaviour
{
    public Texture2D mainTex;
    public Texture2D splitTex;

    public int minSplitCount;
    public int maxSplitCount;

    public int sameSplitSteps = 2;

    [Multiline]
    public string outTextureName = "ProgressBarAtlas";
}
