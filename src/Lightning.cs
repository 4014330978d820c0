/*
 * Pooled lightning effect that passes a target position to the materials of its renderers.
 * SetTarget stores the target, starts the lifetime countdown and writes the target into both
 * shader vectors. Update then, at most every updateInterval seconds, can turn the effect toward
 * the target. It writes the target to _TargetPos and a point offset along the effect's right and
 * up axes to _TargetPos2. The effect releases itself once lifeTime has passed since SetTarget.
 * Initialize clears the deadline, so a reused instance waits for a new target.
 */
using UnityEngine;

public class Lightning : IPoolableEffect
{
    public float updateInterval = 0.01f;
    public float lifeTime = 1.0f;
    public Renderer[] lightningRenderers;

    public float upTargetSize;
    public float rightTargetSize;

    public bool lookAtTarget = true;


    protected float nextUpTime;
    protected Transform target, trans;

    /// <summary>
    /// float.MaxValue keeps the effect alive until SetTarget sets a deadline.
    /// </summary>
    private float destroyTime = float.MaxValue;

    protected override void Awake()
    {
        base.Awake();

        trans = transform;
    }

    public void SetTarget(Transform target)
    {
        this.target = target;
        destroyTime = Time.time + lifeTime;

        var targetPosit = new Vector4(target.position.x, target.position.y, target.position.z, 1);
       

        foreach (var rend in lightningRenderers)
        {
            // Renderer.material gives each renderer its own material instance, so setting these
            // vectors does not touch the shared material.
            rend.material.SetVector("_TargetPos", targetPosit);
            rend.material.SetVector("_TargetPos2", targetPosit);
        }
    }

    void Update()
    {
        // With no target the update is skipped without pushing the next update time forward, so
        // it is retried every frame; the lifetime check below still runs.
        if (nextUpTime < Time.time && target != null)
        {
            nextUpTime = Time.time + updateInterval;

            if (lookAtTarget) 
                trans.LookAt(target);

            var targetPosit = new Vector4(target.position.x, target.position.y, target.position.z, 1);
            var targetPosit2 = new Vector4(target.position.x, target.position.y, target.position.z, 1);
            // Example: a rightTargetSize of 0.5 and an upTargetSize of 0 put the second point half
            // a unit to the effect's right of the target.
            Vector3 right = (trans.right * rightTargetSize);
            Vector3 up = (trans.up * upTargetSize);

            targetPosit2.x += right.x + up.x;
            targetPosit2.y += right.y + up.y;
            targetPosit2.z += right.z + up.z;

            foreach (var rend in lightningRenderers)
            {
                rend.material.SetVector("_TargetPos", targetPosit);
                rend.material.SetVector("_TargetPos2", targetPosit2);
            }
        }

        // An infinite lifetime never triggers the release.
        if (lifeTime != float.PositiveInfinity && Time.time > destroyTime)
        {
            Release();
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        destroyTime = float.MaxValue;
    }
}
