/*
 * At random intervals between min and max seconds, spawns one of five effects at this position,
 * with rotPoint's rotation. OnEnable draws the first interval and restarts the clock. After each
 * spawn the clock resets and a new interval is drawn, so any overshoot of the deadline is
 * discarded.
 */
using UnityEngine;

public class Random_Time_instantiate_between5 : MonoBehaviour {

    float clock;
    public UnityEngine.Transform rotPoint;
    public UnityEngine.Transform element1;
    public UnityEngine.Transform element2;
    public UnityEngine.Transform element3;
    public UnityEngine.Transform element4;
    public UnityEngine.Transform element5;
    UnityEngine.Transform toSpawn;
    public float timeTo = 1;
    public float min = 0.01f;
    public float max = 0.1f;

    void Update()
    {
        clock += Time.deltaTime;
        if (timeTo < clock)
        {
            // The integer Range excludes its maximum, so the draw is 1 to 5 with equal odds. Every
            // case assigns toSpawn, so it never keeps a stale or unset value.
            switch (Random.Range(1,6))
            {
                case 1:
                    toSpawn = element1;
                    break;
                case 2:
                    toSpawn = element2;
                    break;
                case 3:
                    toSpawn = element3;
                    break;
                case 4:
                    toSpawn = element4;
                    break;
                case 5:
                    toSpawn = element5;
                    break;
            }
            // If the chosen element slot is empty in the inspector, the effect manager receives
            // null.
            EffectManager.CreateFxEffect(toSpawn, EffectManager.Transform, transform.position, rotPoint.rotation);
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
