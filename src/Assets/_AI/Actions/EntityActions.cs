using Assets._Controllable.BasicEntity;
using UnityEngine;

/// <summary>
/// Base of the behaviour-tree actions of an entity: a component whose public bool methods the
/// React tree checks as conditions and whose IEnumerator&lt;NodeResult&gt; methods it runs as
/// actions. The entity's master controller binds it; one added later by the reactor binds itself.
/// </summary>
public class EntityActions : MonoBehaviour
{
    public IEntityControllable Entity { get; private set; }

    public virtual void Initialize(IEntityControllable entity)
    {
        Entity = entity;
    }

    protected virtual void Awake()
    {
        var entity = GetEntityComponent<Entity>();
        if (entity != null && entity.Inited && entity.Controller != null)
            Initialize(entity.Controller.Entity);
    }

    /// <summary>
    /// Looks on this object first and then on its direct parent, as the controllers do.
    /// </summary>
    public T GetEntityComponent<T>() where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null && transform.parent != null)
            component = transform.parent.gameObject.GetComponent<T>();
        return component;
    }
}
