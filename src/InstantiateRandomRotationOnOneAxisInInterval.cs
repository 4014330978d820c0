/*
 * At random intervals between min and max seconds, rolls this object to a random angle about local
 * Z and spawns the effect at that world rotation. OnEnable draws the first interval and restarts
 * the clock.
 */
using UnityEngine;
public class InstantiateRandomRotationOnOneAxisInInterval : MonoBehaviour
{

    float clock;
    public UnityEngine.Transform spawn;
    Transform rotationHolder;
    public float timeTo = 1;

    public float min = 0.01f;
    public float max = 0.1f;

    void Update()
    {
        clock += Time.deltaTime;
        if (timeTo < clock)
        {
            // A range of -360 to 360 covers each angle twice.
            transform.localEulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-360f, 360f));
            EffectManager.CreateFxEffect(spawn, EffectManager.Transform, transform.position, transform.rotation);

            transform.parent = transform;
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
