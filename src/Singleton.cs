/*
 * Generic base that keeps one static instance per type, kept across scene loads; when another copy
 * wakes, the older object is destroyed and the newest becomes the instance.
 */
using UnityEngine;


public abstract class Singleton<T> : MonoBehaviour
    where T : Singleton<T>
{
    public static T instance;

    #region Instance control
    protected Singleton<T> InstanceCheck(Singleton<T> instanceCheck)
    {
        if (instanceCheck != null && instanceCheck != this)
            DestroyImmediate(instanceCheck.gameObject);
        DontDestroyOnLoad(gameObject);

        return this;
    }

    protected virtual void Awake()
    {
        instance = InstanceCheck(instance) as T;
    }

    protected virtual void OnDestroy()
    {
        if (instance==this)
            instance = null;
    }

    #endregion
}
