/*
 * Makes a point light flicker: once per change interval it moves the light from its starting local
 * position by a random fraction of offset and adds a random fraction of intensinityChange to its
 * starting intensity. It removes itself when no LightManager instance exists.
 */
using UnityEngine;

public class AutoLightBlink : MonoBehaviour
{

    public float changeInterval = 1;

    public Vector3 offset;

    public float intensinityChange;

    public PointLightEffect pointLight;

    

    private Vector3 basePos;

    private float baseIntensinity;

    private float nextChangeTime;

    void Awake()
    {
        if (pointLight == null)
        {
            pointLight = gameObject.GetComponent<PointLightEffect>();
        }
    }

    void Start()
    {
        if (Singleton<LightManager>.instance == null)
        {
            Destroy(this);
            return;
        }

        // Base values are captured once, so each change starts from them and changes never build
        // on each other.
        basePos = pointLight.trans.localPosition;
        baseIntensinity = pointLight.intensinity;
       
    }

    void Update()
    {
        if (nextChangeTime < Time.time)
        {
            nextChangeTime = Time.time + changeInterval;
            pointLight.trans.localPosition = basePos + Random.value * offset;
            pointLight.intensinity = baseIntensinity + Random.value * intensinityChange;
        }
    }
}
