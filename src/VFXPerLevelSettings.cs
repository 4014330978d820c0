/*
 * Serializable per-level particle values (lifetime, size, speed, delay), listed next to the
 * particle systems they go with.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VFXPerLevelSettings
{
    public float sLifeTime;
    public float sSize;
    public float sSpeed;
    public float delay;
}

[System.Serializable]
public class VFXPerLevelSettingsList
{
    public List<VFXPerLevelSettings> perLvlSettings;
    public List<ParticleSystem> psList;
}
