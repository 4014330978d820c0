/*
 * On Awake, sets the renderer's shared material colour from the first entry whose name is a
 * substring of the last loaded map's scene name, then removes the component. Since the material is
 * shared, every renderer using it gets that colour.
 */
using System;
using System.Collections.Generic;
using Assets.maps;
using UnityEngine;

public class MaterialColorSetMapDependent : MonoBehaviour {
    [Serializable]
    public class ColorForMap {
        public string mapSceneName;
        public Color color;
    }

    public Renderer rend;
    public List<ColorForMap> colors;

    public void Awake() {
        // With no list the component returns early and is not destroyed.
        if (colors == null) return;
        foreach (ColorForMap colorpair in colors) {
            if (MapManager.instance.LastLoadedMap.mapSceneName.Contains(colorpair.mapSceneName)) {
                rend.sharedMaterial.color = colorpair.color;
                break;
            }
        }
        Destroy(this);
    }

    /// <summary>
    /// Selecting the object in the editor fills rend from the attached renderer when it is unset.
    /// </summary>
    void OnDrawGizmosSelected() {
        if (rend == null) {
            rend = renderer;
        }
    }
}
