/*
 * When the guicut debug option is on, gets a capture camera from EffectManager for the masked
 * layers at the given texture width. The camera clears to black and its texture is published
 * globally under textureProperty. It is created only in play mode, when none exists, and destroyed
 * on disable.
 */
using UnityEngine;
using Assets._Debug;

public class GUICutMaskSupport : MonoBehaviour {
    public Camera basicCamera;

    public LayerMask mask;
    public string textureProperty = "_GUICutMask";
    public int textureWidth = 256;

    private Camera cam;

    void OnEnable() {
        if (Application.isPlaying && cam == null) {
            if (DebugManager.options[DebugOption.guicut]) {
                cam = Singleton<EffectManager>.instance.SetupCaptureCamera(mask, textureWidth, textureProperty, basicCamera);
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = Color.black;

                Shader.SetGlobalTexture(textureProperty, cam.targetTexture);
            }
        }
    }


    void OnDisable() {
        if (cam != null) {
            Destroy(cam.gameObject);
        }
    }
}
