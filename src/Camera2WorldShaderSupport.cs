/*
 * Before each cull of the attached camera, publishes its camera-to-world matrix as the global
 * shader matrix _Camera2World.
 */
using UnityEngine;

public class Camera2WorldShaderSupport : MonoBehaviour {
    [HideInInspector]
    public Camera cam;

    void Awake() {
        cam = camera;
    }

    void OnPreCull() {
        if (cam) {
            Shader.SetGlobalMatrix("_Camera2World", cam.cameraToWorldMatrix);
        }
    }
}
