/*
 * Keyed property store indexed by BundleProperty, with typed getters that take a fallback, typed
 * setters, per-key change callbacks and a ForceFullResend call.
 */
using UnityEngine;
using Assets._Network.Codes;

public interface IDataBundle
{
    int getInt(BundleProperty key, int defaultValue= 0);
    float getFloat(BundleProperty key, float defaultValue = 0);
    /// <summary>
    /// The fallback new Vector3() is the zero vector.
    /// </summary>
    Vector3 getVector3(BundleProperty key, Vector3 defaultValue = new Vector3());

    void setInt(BundleProperty key, int value);
    void setFloat(BundleProperty key, float value);
    void setVector3(BundleProperty key, Vector3 value);

    /// <summary>
    /// Restricted to reference types so that the fallback can default to null.
    /// </summary>
    T getValue<T>(BundleProperty key, T defaultValue = null) where T : class;
    void setValue<T>(BundleProperty key, T value) where T : class;

    void addOnChangeEvent(BundleProperty key, DataBundle.OnChangeDelegate action);
    void delOnChangeEvent(BundleProperty key, DataBundle.OnChangeDelegate action);

    void ForceFullResend();
}
