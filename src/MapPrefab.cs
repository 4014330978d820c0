/*
 * Pairs a map name with its preview texture for editing in serialized inspector lists.
 */
using System;
using UnityEngine;

[Serializable]
public class MapPrefab
{
    [SerializeField]
    public string MapName;
    [SerializeField]
    public Texture2D Texture;  
}
