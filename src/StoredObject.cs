/*
 * Pools instances of a MonoBehaviour type T, keyed by the prefab they were cloned from.
 * GetInstanceOfThis, called on the prefab, reuses a deactivated clone or instantiates a new one.
 * Deactivate parks a clone far away, disables it and queues it under its prefab. The pool is
 * static per T and is discarded whenever the loaded level changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class StoredObject<T> : MonoBehaviour where T : StoredObject<T>
{
	
    private static Dictionary<object, Queue<T>> pool = null;
    /// <summary>
    /// -2 differs from the loaded level at the first call, so that call builds the dictionary.
    /// </summary>
    private static int lastPoolInitLevel = -2;
	
	private static Vector3 storePos = new Vector3(-10000f, -10000f, -10000f);
	
	private T instancedFromPrefab;

    public T GetInstanceOfThis()
    {
        return GetInstanceOfThis(storePos);
    }
    
    public T GetInstanceOfThis(Vector3 pos)
    {

        // The first request after a level change starts an empty pool, so it always instantiates.
        if (lastPoolInitLevel != Application.loadedLevel)
        {
            lastPoolInitLevel = Application.loadedLevel;
            pool = new Dictionary<object, Queue<T>>();
        }
        else
        {
            Queue<T> arr = null;
            if (pool.TryGetValue(this, out arr))
            {
                if (arr.Count > 0)
                {
                    T t = arr.Dequeue();
                    try
                    {
                        // A queued clone that was destroyed elsewhere throws on gameObject, and
                        // the catch falls through to a fresh Instantiate.
                        GameObject go = t.gameObject;
                        // Position is set before activation, so enable callbacks see the new spot.
                        // Reused clones keep their old rotation, while new ones get identity.
                        go.transform.position = pos;
                        go.SetActive(true);
                        return t;
                    }
                    catch {}
                }
            }
        }

        T newT = (T)Object.Instantiate(this, pos, Quaternion.identity);
        // instancedFromPrefab is set only here, so Deactivate expects an object obtained from
        // GetInstanceOfThis.
        newT.instancedFromPrefab = (T)this;
        return newT;
    }

    public void Deactivate()
    {
		transform.position = storePos;
		
        if (lastPoolInitLevel != Application.loadedLevel)
        {
            lastPoolInitLevel = Application.loadedLevel;
            pool = new Dictionary<object, Queue<T>>();
        }
        if (pool.ContainsKey(instancedFromPrefab))
            pool[instancedFromPrefab].Enqueue((T)this);
        else
        {
            Queue<T> arr = new Queue<T>();
            arr.Enqueue((T)this);
            pool[instancedFromPrefab] = arr;
        }
        gameObject.SetActive(false);
    }
}
