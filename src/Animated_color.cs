/*
 * Blends the renderer's material colour back and forth between colorStart and colorEnd, taking
 * duration seconds per leg.
 */
using UnityEngine;

public class Animated_color : MonoBehaviour
{
    public Color colorStart = Color.red;
    public Color colorEnd = Color.green;
    public float duration = 1.0F;

    void Update()
    {
        // PingPong keeps t in [0,1]. Time.time 1.5 with duration 1 gives t 0.5.
        float t = Mathf.PingPong(Time.time, duration) / duration;
        renderer.material.color = Color.Lerp(colorStart,colorEnd,t);
    }
}
