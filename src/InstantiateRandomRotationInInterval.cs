/*
 * Emits spark from this position at random intervals between min and max seconds, oriented like
 * rotLike. OnEnable draws the first interval and restarts the clock.
 */
using UnityEngine;

public class InstantiateRandomRotationInInterval : MonoBehaviour 
{

    float clock;
    public UnityEngine.Transform spark;
    public UnityEngine.Transform rotLike;
    public float timeTo = 1;
    public float min = 0.01f;
    public float max = 0.1f;

    void Update()
    {
        clock += Time.deltaTime;
        // clock resets to zero, so any overshoot is dropped and at most one effect spawns per
        // frame.
        if (timeTo < clock)
        {
            EffectManager.CreateFxEffect(spark, EffectManager.Transform, transform.position, rotLike.rotation);
            clock = 0;
            timeTo = UnityEngine.Random.Range(min, max);
        }
    }

    void OnEnable()
    {
        timeTo = UnityEngine.Random.Range(min, max);
        clock = 0;
    }
}
