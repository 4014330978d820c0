/*
 * Emits spark from this position at random intervals between min and max seconds, in a random
 * direction. OnEnable restarts the clock and draws the first interval.
 */
using UnityEngine;

public class Random_Time_instantiate : MonoBehaviour {

    float clock;
    public UnityEngine.Transform spark;
    public float timeTo = 1;
    public float min = 0.01f;
    public float max = 0.1f;

    void OnEnable()
    {
        clock = 0;
        timeTo = UnityEngine.Random.Range(min, max);
    }

    void Update()
    {
        clock += Time.deltaTime;
        if (timeTo < clock)
        {
            // The assignment inside the call also turns this object to the random rotation, and
            // that same rotation is passed to the effect.
            EffectManager.CreateFxEffect(spark, EffectManager.Transform, transform.position, transform.rotation = Random.rotation);
            clock = 0;
            timeTo = UnityEngine.Random.Range(min, max);
        }
    }
}
