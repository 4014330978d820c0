/*
 * Gives the camera its own copy of a template render texture in Awake. In Start it can bind that
 * copy as _MainTex on a renderer, then it removes the component.
 */
using UnityEngine;

public class DynamicRenderTextureCreator : MonoBehaviour {
    public Camera camera;
    public RenderTexture renderTextureTemplate;
    public Renderer rendererToAutoBindTexture;

    void Awake() {
        camera.targetTexture = (RenderTexture) Instantiate(renderTextureTemplate);
    }

    void Start() {
        if (rendererToAutoBindTexture != null) {
            rendererToAutoBindTexture.material.SetTexture("_MainTex", camera.targetTexture);
        }
        Destroy(this);
    }
}
