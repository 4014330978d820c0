/*
 * Declares three callback shapes that carry a hit victim, a position, or a spawned BulletEffect.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public delegate void BulletHitEvent(IEntityControllable victim);

public delegate void BulletPosEvent(Vector3 pos);

public delegate void BulletSpawnEvent(BulletEffect bullet);
