/*
 * Once, on Awake, turns on the objects of each entry whose mode matches the last loaded map's game
 * mode and turns off the rest, then removes itself.
 */
using UnityEngine;
using Assets.maps;
using System;

public class GameModeDependentEnabler : MonoBehaviour {
    public ModeDependent[] modeDependecies;

    void Awake()
    {
        foreach (var mDep in modeDependecies)
        {
            foreach (var obj in mDep.objects)
            {
                if (obj != null)
                    obj.SetActive(mDep.mode == Singleton<MapManager>.instance.LastLoadedMap.gameMode);
            }
        }
        // Destroys only this component, not the GameObject.
        Destroy(this);
    }

    [Serializable]
    public class ModeDependent
    {
        public GameObject[] objects;
        public GameMode mode;
    }

}
