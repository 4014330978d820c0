/*
 * Holds a serializable set of effect prefabs tagged by type, searched linearly.
 */
using UnityEngine;

[System.Serializable]
public class EntityDataEffectPackage {

    [System.Serializable]
    public class Effect
    {
        public Transform prefab;
        public EntityDataEffectType type;
    }

    public Effect[] effects;

    /// <summary>
    /// Returns the first matching entry's prefab, or null when no type matches.
    /// </summary>
    public Transform FindEffectPrefab( EntityDataEffectType type )
    {
        for ( int i = 0; i < effects.Length; ++i )
        {
            if ( effects [ i ].type == type )
                return effects [ i ].prefab;
        }

        return null;
    }
}
