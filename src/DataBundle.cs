/*
 * Stores one bundle's values in a Hashtable keyed by the byte value of BundleProperty, and calls a
 * per-key change delegate whenever a value is set. Reads return the stored value only when it has
 * the requested type; otherwise they return the caller's default. BundleManager creates this plain
 * kind on clients that are not game master and applies received values through setValue, so
 * listeners fire there too.
 */
using System;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// DataBundle containing information that will be set with higher priority in favore of 
/// data that would be sent via syncInterval.
/// </summary>
public class DataBundle : IDataBundle
{
    #region Constructors/Destructors

    public DataBundle(string id)
    {
        this.id = id;
    }

    #endregion

    #region Private Variables

    protected string id;
    public Hashtable data = new Hashtable();

    /// <summary>
    /// One delegate slot per key byte, 64 in all. A property whose byte value is 64 or higher
    /// throws IndexOutOfRangeException on set or on adding an event.
    /// </summary>
    public OnChangeDelegate[] events =
        new OnChangeDelegate[64];

    #endregion

    #region Public Methods

    public T getValue<T>(BundleProperty key, T defaultValue) where T : class
    {
        if (data.ContainsKey((byte)key))
        {
            // A stored value of another type yields the default rather than throwing; for example,
            // a stored float read as string gives defaultValue.
            return data[(byte)key] is T ? ((T)data[(byte)key]) : defaultValue;
        }
        return defaultValue;
    }

    public virtual void setValue<T>(BundleProperty key, T value) where T : class
    {
        data[(byte)key] = value;
        if (events[(byte)key] != null)
        {
            // The Type argument is the generic T, not the runtime type of the value. A caller
            // passing a value typed as object, as BundleManager does, reports typeof(object).
            events[(byte)key](key, value, typeof(T));
        }
    }

    /// <summary>
    /// Add an on change value delegate that will be raised when the chosen value is set.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="action"></param>
    public virtual void addOnChangeEvent(BundleProperty key, OnChangeDelegate action)
    {
        if (events[(byte)key] != null)
        {
            // Delegates combine, so adding the same action twice makes it run twice per set.
            events[(byte)key] += action;
        }
        else
        {
            events[(byte)key] = action;
        }
    }

    /// <summary>
    /// Unbind an on change value delegate.
    /// </summary>
    /// <param name="key"></param>
    /// <param name="action"></param>
    public virtual void delOnChangeEvent(BundleProperty key, OnChangeDelegate action)
    {
        if (events[(byte)key] != null)
        {
            // Removes one registration. When the last one goes, the slot becomes null, and setters
            // skip the call.
            events[(byte)key] -= action;
        }
    }

    #region Deprecated functions

    public int getInt(BundleProperty key, int defaultValue)
    {
        if (data.ContainsKey((byte)key))
        {
            // No numeric conversion happens: an int stored under a key makes getFloat on that key
            // return the default.
            return data[(byte)key] is int ? ((int)data[(byte)key]) : defaultValue;
        }
        return defaultValue;
    }

    public float getFloat(BundleProperty key, float defaultValue = 0)
    {
        if (data.ContainsKey((byte)key))
        {
            return data[(byte)key] is float ? ((float)data[(byte)key]) : defaultValue;
        }
        return defaultValue;
    }

    public Vector3 getVector3(BundleProperty key, Vector3 defaultValue = default(Vector3))
    {
        if (data.ContainsKey((byte)key))
        {
            return data[(byte)key] is Vector3 ? ((Vector3)data[(byte)key]) : defaultValue;
        }
        return defaultValue;
    }


    public virtual void setInt(BundleProperty key, int value)
    {
        data[(byte)key] = value;
        if (events[(byte)key] != null)
        {
            // Same store-then-notify order as setValue, so listeners always see the new value
            // already in data.
            events[(byte)key](key, value, typeof(int));
        }
    }

    public virtual void setFloat(BundleProperty key, float value)
    {
        data[(byte)key] = value;
        if (events[(byte)key] != null)
        {
            events[(byte)key](key, value, typeof(float));
        }
    }

    public virtual void setVector3(BundleProperty key, Vector3 value)
    {
        data[(byte)key] = value;
        if (events[(byte)key] != null)
        {
            events[(byte)key](key, value, typeof(Vector3));
        }
    }

    #endregion

    /// <summary>
    /// Does nothing here; BundleManager's full sync reads data directly instead of calling this.
    /// </summary>
    public virtual void ForceFullResend()
    {
    }

    #endregion

    public delegate void OnChangeDelegate(BundleProperty key, object value, Type type);
}
