/*
 * Emulates up to three point lights per renderer through material properties and the LIGHTS1..3
 * keywords, only at Med quality or higher. After Start two coroutines run. Every
 * updateLightTargetInterval, UpdateLightTargets picks the nearest in-range lights for each visible
 * registered renderer and writes their fixed parameters. Every updateInterval, UpdateLights writes
 * the current position and intensity of the picked lights. Renderer.material gives each renderer
 * its own material instance.
 */
using System.Collections;
using System.Collections.Generic;
using Assets;
using UnityEngine;
using System.Linq;

public class LightManager : Singleton<LightManager> {
    public const int maxLightsCount = 3;

    [SerializeField] private List<Renderer> renderersAffectedByLights;
    [SerializeField] private List<PointLightEffect> pointLights;

    private string[] lightPosParamNames;
    private string[] lightPowParamNames;
    private string[] lightPowerLimitParamNames;
    private string[] lightRangeParamNames;
    private string[] lightColorParamNames;
    private string[] lightEnableKeyworlds;

    private Dictionary<Renderer, PointLightEffect[]> lightTargets;
    private Dictionary<Renderer, PointLightEffect[]> newLightTargets = new Dictionary<Renderer, PointLightEffect[]>();
    public float updateInterval = 0.025f;
    public float updateLightTargetInterval = 1f;

    protected override void Awake() {
        base.Awake();
        lightTargets = new Dictionary<Renderer, PointLightEffect[]>();

        // Names are built once; index 0 gives _LightPos1 and keyword LIGHTS1, so per-tick updates
        // build no strings.
        lightPosParamNames = new string[maxLightsCount];
        lightPowParamNames = new string[maxLightsCount];
        lightPowerLimitParamNames = new string[maxLightsCount];
        lightRangeParamNames = new string[maxLightsCount];
        lightColorParamNames = new string[maxLightsCount];
        lightEnableKeyworlds = new string[maxLightsCount];
        for (int a = 0; a < maxLightsCount; a++) {
            lightPosParamNames[a] = "_LightPos" + (a + 1);
            lightPowParamNames[a] = "_LightPow" + (a + 1);
            lightPowerLimitParamNames[a] = "_LightPowerLimit" + (a + 1);
            lightRangeParamNames[a] = "_LightRange" + (a + 1);
            lightColorParamNames[a] = "_LightColor" + (a + 1);
            lightEnableKeyworlds[a] = "LIGHTS" + (a + 1);
        }
    }

    private void Start() {
        // Below Med the manager destroys itself before starting any coroutine, so no light data is
        // written.
        if (Singleton<QualityManager>.instance.GameQuality < Quality.Med) {
            Destroy(this);
            return;
        }
        StartCoroutine(UpdateLightsCoroutine());
        StartCoroutine(UpdateTargetsCoroutine());
    }

    private IEnumerator UpdateLightsCoroutine() {
        // The loop ends once the component is destroyed, since a destroyed Unity object converts
        // to false.
        while (this) {
            yield return new WaitForSeconds(updateInterval);
            UpdateLights();
        }
    }

    private IEnumerator UpdateTargetsCoroutine() {
        while (this) {
            yield return new WaitForSeconds(updateLightTargetInterval);
            UpdateLightTargets();
        }
    }

    private void UpdateLights() {
        // Only position, with intensity in w, changes per tick; colour, range and keywords come
        // from UpdateLightTargets. A slot whose light is null, inactive or off screen by its
        // visibility renderer is zeroed and its keyword disabled. Only UpdateLightTargets enables
        // a keyword again.
        if (lightTargets == null) return;
        foreach (KeyValuePair<Renderer, PointLightEffect[]> kp in lightTargets) {
            Renderer target = kp.Key;
            if (target == null || !target.isVisible) continue;

            PointLightEffect[] lights = kp.Value;
            for (int a = 0; a < lights.Length; a++) {
                PointLightEffect light = lights[a];
                if (light != null && light.gameObject.activeSelf) {
                    if (light.visibilityCheckRenderer != null && !light.visibilityCheckRenderer.isVisible) {
                        DisableEnableLightForMaterial(a, target.material, false);
                    } else {
                        target.material.SetVector(
                            lightPosParamNames[a],
                            new Vector4(
                                light.trans.position.x, 
                                light.trans.position.y,
                                light.trans.position.z,
                                light.CurrentIntensinity));
                    }
                } else {
                    DisableEnableLightForMaterial(a, target.material, false);
                }
            }
        }
    }

    private void DisableEnableLightForMaterial(int lightId, Material mat, bool enable) {
        if (enable) {
            mat.EnableKeyword(lightEnableKeyworlds[lightId]);
        } else {
            // Zeroing the vector also zeroes the intensity in w.
            mat.SetVector(lightPosParamNames[lightId], Vector4.zero);
            mat.DisableKeyword(lightEnableKeyworlds[lightId]);
        }
    }

    /// <summary>
    /// Keeps the closest lights to each renderer's bounds centre, up to maxLightsCount, by squared
    /// distance. The first lights fill empty slots while minPosId tracks the slot holding the
    /// farthest. Once the slots are full, a nearer light replaces that farthest one and the
    /// farthest is searched again. For example, slots at 4, 9 and 1 plus a light at 2 give 4, 2, 1,
    /// and the slot at 4 becomes the next to replace.
    /// </summary>
    private void UpdateLightTargets(PointLightEffect forceLightShow = null) {
        float[] sqrRanges = new float[maxLightsCount];

        foreach (Renderer r in renderersAffectedByLights) {
            if (r == null || !r.isVisible) continue;

            PointLightEffect[] topLights = null;
            // An existing array is reused and refilled in place, so the live map and the new map
            // share it.
            if (!lightTargets.TryGetValue(r, out topLights)) topLights = new PointLightEffect[maxLightsCount];
            int insertedLights = 0;
            Vector3 center = r.bounds.center;
            float maxSqrDistance = 0;
            float curSqrDistance;
            int minPosId = 0;

            foreach (PointLightEffect pl in pointLights) {
                // && binds tighter than ||, so a light is skipped when inactive, or when its
                // visibility renderer is off screen unless it is the light forced in by
                // AddPointLight.
                if (
                    (pl.visibilityCheckRenderer != null && !pl.visibilityCheckRenderer.isVisible) &&
                    (forceLightShow != pl) || !pl.gameObject.activeSelf) {
                    continue;
                }
                curSqrDistance = (r.bounds.center - pl.trans.position).sqrMagnitude;

                // Squared distances avoid a square root; toleranceRange 5 reaches renderers whose
                // bounds centre is within 5 units.
                if (curSqrDistance > pl.toleranceRange*pl.toleranceRange) {
                    continue;
                }

                if (insertedLights == 0) {
                    topLights[0] = pl;
                    maxSqrDistance = sqrRanges[0] = curSqrDistance;
                    insertedLights++;
                    continue;
                }
                if (insertedLights < maxLightsCount) {
                    topLights[insertedLights] = pl;
                    sqrRanges[insertedLights] = curSqrDistance;

                    if (curSqrDistance > maxSqrDistance) {
                        maxSqrDistance = curSqrDistance;
                        minPosId = insertedLights;
                    }
                    insertedLights++;
                    continue;
                }

                if (curSqrDistance < maxSqrDistance) {
                    maxSqrDistance = curSqrDistance;
                    sqrRanges[minPosId] = curSqrDistance;
                    topLights[minPosId] = pl;

                    for (int a = 0; a < maxLightsCount; a++) {
                        if (maxSqrDistance < sqrRanges[a]) {
                            maxSqrDistance = sqrRanges[a];
                            minPosId = a;
                        }
                    }
                }
            }

            if (insertedLights == 0) {
                for (int a = 0; a < maxLightsCount; a++) {
                    DisableEnableLightForMaterial(a, r.material, false);
                }
                continue;
            }

            // Only the keyword for the number of chosen lights is enabled, so two lights enable
            // LIGHTS2. Slots past that count are nulled below, so UpdateLights zeroes them.
            DisableEnableLightForMaterial(insertedLights-1, r.material, true);

            for (int a = 0; a < maxLightsCount; a++) {
                if (a < insertedLights) {
                    PointLightEffect pl = topLights[a];
                    r.material.SetFloat(lightPowParamNames[a], pl.lightPow);
                    r.material.SetFloat(lightRangeParamNames[a], pl.range);
                    r.material.SetFloat(lightPowerLimitParamNames[a], pl.lightPowerLimit);
                    r.material.SetVector(lightColorParamNames[a], pl.lightColor);
                } else {
                    topLights[a] = null;
                }
            }

            // Renderers skipped in this pass are left out of the new map, so UpdateLights no
            // longer touches them.
            newLightTargets[r] = topLights;
        }

        // Double buffering: the new map goes live and the old dictionary is cleared for reuse on
        // the next pass.
        var swap = lightTargets;
        lightTargets = newLightTargets;
        newLightTargets = swap;
        newLightTargets.Clear();
    }

    /// <summary>
    /// Accepts only renderers whose shared material has _LightPos1 and lacks the NOUSE_LIGHT
    /// keyword; duplicates are ignored and all slots start off.
    /// </summary>
    public void AddRendererAffectedByLight(Renderer r) {
        if (r.sharedMaterial == null ||
            !r.sharedMaterial.HasProperty(lightPosParamNames[0]) ||
            r.sharedMaterial.shaderKeywords.Contains("NOUSE_LIGHT")) return;
        if (renderersAffectedByLights.Contains(r)) return;
        renderersAffectedByLights.Add(r);
        for (int a = 0; a < maxLightsCount; a++) {
            DisableEnableLightForMaterial(a, r.material, false);
        }
    }

    public void RemoveRendererAffectedByLight(Renderer r) {
        renderersAffectedByLights.Remove(r);
    }

    /// <summary>
    /// The new light is forced into selection even while its visibility renderer is off screen, and
    /// positions are written at once instead of on the next ticks.
    /// </summary>
    public void AddPointLight(PointLightEffect pointLight) {
        pointLights.Add(pointLight);
        UpdateLightTargets(pointLight);
        UpdateLights();
    }

    /// <summary>
    /// Retargets at once, so after this call no renderer in the live map holds the removed light.
    /// </summary>
    public void RemovePointLight(PointLightEffect pointLight) {
        pointLights.Remove(pointLight);
        UpdateLightTargets();
    }

    /// <summary>
    /// Editor gizmos: lines for the chosen lights, blue or red by the light's visibility. Yellow
    /// spheres mark visible registered renderers, and white lines join each to its nearest light by
    /// bounds distance, within a squared distance of 100000 and regardless of range.
    /// </summary>
    void OnDrawGizmosSelected() {
        if (renderersAffectedByLights != null && lightTargets != null) {
            foreach (KeyValuePair<Renderer, PointLightEffect[]> kp in lightTargets) {
                Renderer rend = kp.Key;
                if (!rend.isVisible) continue;
                PointLightEffect[] lights = kp.Value;

                for (int a = 0; a < lights.Length; a++) {
                    var light = lights[a];
                    if (light != null) {
                        if (light.visibilityCheckRenderer != null && !light.visibilityCheckRenderer.isVisible) {
                            Gizmos.color = Color.red;
                        } else {
                            Gizmos.color = Color.blue;
                        }

                        var diff = rend.bounds.SqrDistance(lights[a].trans.position);
                        Gizmos.DrawLine((rend.bounds.center - lights[a].trans.position).normalized*Mathf.Sqrt(diff)+ rend.bounds.center,lights[a].trans.position);
                    }
                }
            }

            foreach (Renderer r in renderersAffectedByLights) {
                if (!r.isVisible) continue;
                Gizmos.color = Color.yellow;
                Gizmos.DrawSphere(r.bounds.center,0.2f);
                PointLightEffect nearestPl = null;
                float nearestSqrRange = 100000;
                foreach (PointLightEffect pl in pointLights) {
                    var plSqrRange = r.bounds.SqrDistance(pl.trans.position);
                    if (plSqrRange < nearestSqrRange) {
                        nearestSqrRange = plSqrRange;
                        nearestPl = pl;
                    }
                }
                
                if (nearestPl != null) {
                    Gizmos.color = Color.white;
                    Gizmos.DrawLine(r.bounds.center,nearestPl.trans.position);
                }
            }
        }
    }
}
