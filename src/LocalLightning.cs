/*
 * A Lightning aimed at the fixed localTarget transform, set on Awake and again after each base
 * Initialize.
 */
using UnityEngine;

public class LocalLightning : Lightning {
    public Transform localTarget;

    protected override void Awake() {
        base.Awake();
        SetTarget(localTarget);
    }

    public override void Initialize() {
        base.Initialize();
        SetTarget(localTarget);
    }
}
