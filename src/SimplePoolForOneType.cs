/*
 * Keeps a last-in-first-out stack of Entity instances for one prefab. On Start it registers with
 * the shared pool registry under prefabName. TakeOne pops an instance or instantiates a new one
 * when the stack is empty. PutBack pushes an instance back for reuse.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Manager.EntityPool;
using UnityEngine;

class SimplePoolForOneType : MyMonoBehaviour, IPoolsEntity
{
    [ContextMenuItem("Show stack", "LogStack")] protected Entity prefab;
    public string prefabName;
    protected Stack<Entity> pool = new Stack<Entity>();

    protected void Start()
    {
        PersistentSingleton<PoolForEnTities>.instance.RegisterPool(this, prefabName);
    }

    public Entity TakeOne(Entity prefab)
    {
        if (pool.Count > 0)
        {
            return pool.Pop();
        }
        // An empty pool instantiates the prefab passed in, not the prefab field. The new instance
        // joins the stack only when it is returned through PutBack.
        return Instantiate(prefab) as Entity;
    }

    public void PutBack(Entity entityInstance)
    {
        // There is no duplicate check, so returning the same instance twice puts it on the stack
        // twice.
        pool.Push(entityInstance);
    }

    protected void LogStack()
    {
        Debug.Log(pool.Count + " items in pool");
        foreach (Entity entity in pool)
        {
            Debug.Log("Herro", entity);
        }
    }

}
