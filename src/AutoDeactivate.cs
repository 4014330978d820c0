/*
 * Hides its GameObject activeTime seconds after the object was last enabled or started, then
 * invokes onDeactivate once and drops all handlers, so they must be added again for each
 * activation.
 */
using UnityEngine;

public class AutoDeactivate : MonoBehaviour
{
    public event System.Action onDeactivate;
    public float activeTime;

    protected float startTime;

    void Start()
    {
        startTime = Time.time;
    }

    void Update()
    {
        if (activeTime + startTime < Time.time)
        {
            gameObject.SetActive(false);
            if (onDeactivate != null)
            {
                onDeactivate();
                // Clearing the event makes each subscription fire at most once.
                onDeactivate = null;
            }
        }
    }

    void OnEnable()
    {
        startTime = Time.time;
    }
}
