/*
 * Registers a renderer's distortion level with DistortionController when game quality is Med or
 * higher, and removes the component otherwise. Registration polls every 0.1 s until the controller
 * exists, so a renderer that wakes first is still added; OnDestroy unregisters while the
 * controller is alive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistortionRenderer : MonoBehaviour {
    public Renderer baseRenderer;
    public int distortionLevel = 1;

    public void Awake() {
        if (Singleton<QualityManager>.instance.GameQuality >= Quality.Med) {
            StartCoroutine(TryAdd());
        } else {
            Destroy(this);
        }
    }

    private IEnumerator TryAdd() {
        while (Singleton<DistortionController>.instance == null) {
            yield return new WaitForSeconds(0.1f);
        }

        Singleton<DistortionController>.instance.AddRenderer(this);
    }

    private void OnDestroy() {
        if (Singleton<DistortionController>.instance != null) Singleton<DistortionController>.instance.RemoveRenderer(this);
    }
}
