/*
 * Base for components that receive animation events: Awake clears Initialized, and Start binds the
 * component to the Entity found on this object or its parents.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

public class AnimationEventHandler : MonoBehaviour
{
    protected Entity entity;

    public bool Initialized { get; private set; }

    public virtual void Initialize(Entity entity)
    {
        this.entity = entity;
        Initialized = true;
    }

    protected virtual void Awake()
    {
        Initialized = false;
    }

    protected virtual void Start()
    {
        Initialize(GetComponentInParent<Entity>());
    }
}
