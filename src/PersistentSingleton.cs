using UnityEngine;


/// <summary>
/// Keeps the first instance: a later one destroys its own object on Awake, and the kept object
/// survives scene loads.
/// </summary>
public abstract class PersistentSingleton<T> : MonoBehaviour
    where T : PersistentSingleton<T>
{
    public static T instance;

    #region Instance control
    protected virtual void Awake()
    {
        // Derived classes that override Awake must call this base method, or instance is never
        // set.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = (T)this;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        // Clears only if this object is the current instance, so destroying a duplicate leaves the
        // live one in place.
        if (instance==this)
            instance = null;
    }

    #endregion
}
