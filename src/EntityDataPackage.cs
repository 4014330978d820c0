/*
 * Unity component grouping the visual, audio and effect assets for one entity under a package
 * name.
 */
using UnityEngine;

public class EntityDataPackage : MonoBehaviour {
    public string packageName;
	
    public Transform skin;
    public AudioEntity sounds;
    public Texture2D icon;
    public BulletEffect bullet;
    public EntityDataEffectPackage effectPack;
    public Transform afterKillPrefab;

}
