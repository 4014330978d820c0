/*
 * Unity component holding an inspector-assigned array of avatar icon textures.
 */
using UnityEngine;

public class AvatarDataPackage : MonoBehaviour {

    public Texture2D[] icons;
}
