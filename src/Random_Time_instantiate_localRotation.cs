/*
 * Emits spark from this position at random intervals between min and max seconds, using rotPoint's
 * world rotation.
 */
using UnityEngine;

public class Random_Time_instantiate_localRotation : MonoBehaviour
{

    float clock;
    public UnityEngine.Transform spark;
    public UnityEngine.Transform rotPoint;
    public float timeTo = 1;
    public float min = 0.01f;
    public float max = 0.1f;

    void Update()
    {
        clock += Time.deltaTime;
        if (timeTo < clock)
        {
            EffectManager.CreateFxEffect(spark, EffectManager.Transform, transform.position, rotPoint.rotation);
            clock = 0;
            // Each spawn draws the next wait; min 0.01 and max 0.1 give 10 to 100 milliseconds.
            timeTo = UnityEngine.Random.Range(min, max);
        }
    }

    void OnEnable()
    {
        timeTo = UnityEngine.Random.Range(min, max);
        clock = 0;
    }
}
