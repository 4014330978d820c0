/*
 * Oscillates the alpha of the renderer's material along a sine wave every frame, using scaled or
 * unscaled time.
 */
using UnityEngine;

public class Animated_alpha : MonoBehaviour {

    public float value_flux = 0;
    public float valueoffset = 0;
    public float timeoffset = 0;
    public bool timescaleIndependant = false;
	public float timemulti = 1;
    float alp = 1f;

    Color col = Color.white;
	void Update () {
        float time = timescaleIndependant ? Time.unscaledTime : Time.time;

        alp = Mathf.Sin((time * timemulti)
            + timeoffset) * value_flux + valueoffset;
        // Mirrors the wave about valueoffset. With valueoffset 0.5 and value_flux 0.5, a sine of 1
        // gives 1 before this step and 0 after it.
        alp = alp * -1 + 2 * valueoffset;

        renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, alp);
	}
}
