/*
 * A pooled effect follows an entity and releases itself once the boost it shows has ended.
 * Initialize must set a target before Update runs, and Start caches the transform. Each frame the
 * effect snaps to the preferred transform, or else to the entity position. At most once per
 * updateInterval it matches a child part's active state to the target's visibility and tests the
 * condition for its BoostType.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Entity = Assets._Controllable.BasicEntity.Entity;

public class BoostVisual : IPoolableEffect {
    public GameObject partToVisualDeactivate;
    protected Entity target;
    protected Transform preferedTargetTransform;
    protected BoostType boostType;

    protected Transform trans;

    protected float nextUpdateTime;
    public float updateInterval = 1f;

    public virtual void Start() {
        trans = transform;
    }

    public void Initialize(BoostType type, Entity target, Transform preferedTargetTransform = null) {
        this.preferedTargetTransform = preferedTargetTransform;
        this.boostType = type;
        this.target = target;
        // Hides the visual part while the target's main renderer is off screen; SetActive is only
        // called when the states differ.
        if (target.MainRenderer.isVisible != partToVisualDeactivate.activeSelf) {
            partToVisualDeactivate.SetActive(target.MainRenderer.isVisible);
        }
    }

    public virtual void Update() {
        if (target == null) {
            Release();
            return;
        }

        if (preferedTargetTransform != null) {
            trans.position = preferedTargetTransform.position;
        } else {
            trans.position = target.Position;
        }

        // Position follows every frame, but the checks below run at most once per updateInterval.
        // nextUpdateTime starts at 0, so the first check runs at once; after that, with the
        // default 1 second, a boost ending 0.2 s after a check stays visible until the next check.
        if (nextUpdateTime > Time.time) {
            return;
        }
        nextUpdateTime = Time.time+updateInterval;


        if (target.MainRenderer.isVisible != partToVisualDeactivate.activeSelf) {
            partToVisualDeactivate.SetActive(target.MainRenderer.isVisible);
        }

        // Each case casts the target to the type that carries its flag, and an invalid cast
        // throws. Boost types not listed keep releaseEffect false and end only on death or a null
        // target.
        bool releaseEffect = false;
        switch (boostType) {
            case BoostType.Incineration:
                releaseEffect = !((Mover) target).IsIncinerated;
                break;
            case BoostType.Bleeding:
                releaseEffect = !((Mover) target).IsBleeding;
                break;
            case BoostType.Armor:
                // Armor and magic resist visuals end once the current value is no longer below its
                // base value.
                releaseEffect = target.Armor >= target.ArmorBase;
                break;
            case BoostType.MagicResist:
                releaseEffect = target.MagicResistance >= target.MagicResistanceBase;
                break;
            case BoostType.Blind:
                releaseEffect = !((IAttackerControllable) target).IsBlind;
                break;
            case BoostType.Stunned:
                releaseEffect = !((IMoverControllable) target).IsStunned;
                break;
            case BoostType.Silenced:
                releaseEffect = !((IHeroControllable) target).IsNegativeSilenced;
                break;
        }
        if (releaseEffect || target.State == EntityState.Dead) {
            Release();
        }
    }
}
