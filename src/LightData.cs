/*
 * Scene component holding near and far lightmaps, light probes, and materials paired with names of
 * game objects to receive them.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightData : MonoBehaviour {
    [System.Serializable]
    public class MaterialData {
        public Material mat;
        public List<string> gameObjectNamesToSet;
    }

    public Texture2D[] nearLightMaps;
	public Texture2D[] farLightMaps;
	public LightProbes lightProbes;
	
    public List<MaterialData> matData;
}
