/*
 * Serializable data for effect customization, with no behaviour of its own. Each entry names a
 * target, a customType and arrays of values for that type. VFXPerCustomizationSettings groups the
 * particle entries and the transform entries into one customization.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class TransCustomizationSettings
{
    public string paramDescription;


    public enum TCustomType
    {
        LPosition,
        LScale,
        LRotation,
        TurnOn,
        Instantiate,
        InstantiateWithChilCustomization
    }

    public TCustomType customType;

    public Transform target;

    /// <summary>
    /// Which of these arrays a customType reads, and how many elements it needs, is set by whatever
    /// consumes these entries.
    /// </summary>
    public Vector3[] vec3Val;

    public bool[] boolVal;

    public Transform[] transforms;
}

[System.Serializable]
public class PartiSCustomizationSettings
{
    public string paramDescription;


    public enum PCustomType
    {
        ParticleSize,
        ParticleLifeTime,
        ParticleSpeed,
        ParticleDelay,
        ParticleColor,
        ParticleEmissionRate
    }

    public PCustomType customType;

    public ParticleSystem target;

    public float[] floatVal;

    public Color[] colorVal;

    public AnimationCurve[] curveVal;


}

[System.Serializable]
public class VFXPerCustomizationSettings
{
    public string customizationDescription;
    public List<PartiSCustomizationSettings> particleSysSettings;
    public List<TransCustomizationSettings> transSettings;



}
