/*
 * Stores configuration on a component with no behavior of its own: enum choices for type, team,
 * mesh version and prefab version, a default skin settings object whose values the tooltip says
 * fill empty per-skin fields, lists of skins and weapon skins, and a shadow prefab reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterPrefabGenerator : MonoBehaviour
{
    public string characterCodename;
    public CharacterType characterType;
    public CharacterTeam characterTeam;
    public MeshVersion meshVersion;
    public PrefabVersion prefabVersion;

    [Tooltip("Values are used if value is null or empty in skin data below.")]
    public CharacterSkinGeneratorData skinDefaultSettings;
    public List<CharacterSkinGeneratorData> skins;
    public List<WeaponSkinData> weaponSkins;

    public GameObject characterShadowPrefab;

    /// <summary>
    /// Unity saves enum fields as their integer value, so reordering or inserting members changes
    /// the meaning of already saved data.
    /// </summary>
    public enum CharacterTeam
    {
        West,
        East
    }

    public enum CharacterType
    {
        Hero,
        Minion
    }

    public enum MeshVersion
    {
        Version1K,
        Version2K,
        Version5K
    }

    public enum PrefabVersion
    {
        Lobby,
        InGame
    }

    [Serializable]
    public class Weapon
    {
        public string boneName;
        public Transform rootObject;
        public Renderer weaponRenderer;
        public GameObject weaponFX;
    }
}
