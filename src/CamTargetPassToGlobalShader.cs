/*
 * Publishes the camera's render target once at Start as a global shader texture under the
 * configured name, then removes itself, so a later target swap is not published.
 */
using UnityEngine;

public class CamTargetPassToGlobalShader : MonoBehaviour {
    public Camera cam;
    public string globalTexProperty;

    void Start() {
        Shader.SetGlobalTexture(globalTexProperty, cam.targetTexture);
        Destroy(this);
    }
}
