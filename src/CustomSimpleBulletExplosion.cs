/*
 * A component that only holds a transform reference named explosion.
 */
using UnityEngine;

public class CustomSimpleBulletExplosion : MonoBehaviour {

    public Transform explosion;
}
