/*
 * Point light data that registers with the LightManager on Start and unregisters on destroy; it
 * removes itself when no manager exists. CurrentIntensinity ramps linearly from zero to
 * intensinity over awakingTime after Awake. Editor gizmos draw range in yellow and toleranceRange
 * in white.
 */
using UnityEngine;

public class PointLightEffect : MonoBehaviour
{
    #region Fields

    public Renderer visibilityCheckRenderer;

    [HideInInspector]
    public Transform trans;

    public float intensinity = 1;

    public float lightPow = 1;

    public float range = 1.7f;

    public float lightPowerLimit = 1;

    public Color lightColor = Color.white;

    public float awakingTime = 0.2f;

    public float toleranceRange = 3;

    private float startTime;

    #endregion Fields

#region Methods

    void Awake()
    {
        trans = transform;
        startTime = Time.time;
    }

    void Start()
    {
        if (Singleton<LightManager>.instance == null)
        {
            Destroy(this);
            return;
        }

        Singleton<LightManager>.instance.AddPointLight(this);
    }

    void OnDestroy()
    {
        if (Singleton<LightManager>.instance != null && this != null)
        {
            Singleton<LightManager>.instance.RemovePointLight(this);
        }
    }

    public float CurrentIntensinity
    {
        get
        {
            var timeDiff = (Time.time - startTime);
            // Once awakingTime has passed, the full intensity is returned with no interpolation.
            if (timeDiff > this.awakingTime)
            {
                return intensinity;
            }

            // For example, with intensinity 1 and awakingTime 0.2, a read 0.05 seconds after Awake
            // gives Lerp(0, 1, 0.25) = 0.25.
            return Mathf.Lerp(0, intensinity, timeDiff / this.awakingTime);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, range);
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, toleranceRange);
    }
#endregion Methods
}
