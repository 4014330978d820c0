/*
 * Component bundling an entity's lobby assets: name, skin, icon, portrait, effects and needed
 * textures.
 */
using UnityEngine;
using System.Collections.Generic;


public class EntityLobbyDataPackage : MonoBehaviour {
    public string packageName;
    public Transform skin;
    public Texture2D icon;
    public Texture2D portait;
    public List<Transform> effects;
    public List<Texture2D> neededTextures;    
}
