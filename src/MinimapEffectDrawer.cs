/*
 * Keeps minimap markers following world targets for a limited time. CreateMinimapEffect spawns a
 * prefab under this object at the target's position, raised to the minimap plane height, and
 * records it. Update, at most every 0.1 seconds, destroys expired markers, shows or hides each one
 * through its optional check, and moves visible markers over their targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinimapEffectDrawer : MonoBehaviour
{
    /// <summary>
    /// effect and effectGo refer to the same spawned instance, and timeToDestroy is an absolute
    /// Time.time value.
    /// </summary>
    public class MinimapEffect
    {
        public Transform effect;
        public GameObject effectGo;
        public Transform target;
        public MinimapEffectActiveCheck canBeActiveCheck;
        public float effectYOffset;
        public float timeToDestroy;
    }

    List<MinimapEffect> effects;

    float lastUpdate;

    [HideInInspector]
    public Transform trans;

    void Start()
    {
        trans = transform;
        effects = new List<MinimapEffect>();
    }

    void Update()
    {
        if (lastUpdate + 0.1f < Time.time)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                MinimapEffect e = effects[i];
                if (e.timeToDestroy < Time.time)
                {
                    Destroy(e.effectGo);
                    effects.RemoveAt(i);
                    // Stepping back ensures the next entry, which has shifted into this index, is
                    // not skipped.
                    i--;
                }
                else
                {
                    // Without a check delegate the marker is always shown.
                    var isActive = e.canBeActiveCheck != null ? e.canBeActiveCheck() : true;

                    if (isActive != e.effectGo.activeSelf) e.effectGo.SetActive(isActive);

                    if (isActive && e.target != null)
                    {
                        Vector3 targetPos = e.target.position;
                        // Only x and z follow the target; the height is the minimap plane plus the
                        // pawn offset plus this marker's own offset.
                        targetPos.y = MinimapScreener.instance.fullViewMapPlane.position.y + MinimapScreener.instance.pawnOffset + e.effectYOffset;
                        e.effect.position = targetPos;
                    }
                }
            }
            lastUpdate = Time.time;
        }
    }
    
    /// <summary>
    /// The effects list is created in Start, so this must run after Start. A lifeTime of 5 at
    /// Time.time 12 expires once Time.time passes 17, and the marker is removed on the next
    /// 0.1-second pass.
    /// </summary>
    public MinimapEffect CreateMinimapEffect(Transform effectPrefab, Transform target, float lifeTime, float yOffset = 1f, MinimapEffectActiveCheck canBeActiveFun = null)
    {
        MinimapEffect e = new MinimapEffect();
        Vector3 pos = target.position;
        pos.y = MinimapScreener.instance.fullViewMapPlane.position.y + MinimapScreener.instance.pawnOffset + yOffset;
        e.effect = (Transform)Instantiate(effectPrefab, pos, effectPrefab.rotation);
        e.effect.parent = trans;
        e.effectGo = e.effect.gameObject;
        e.target = target;
        e.timeToDestroy = Time.time + lifeTime;
        e.canBeActiveCheck = canBeActiveFun;
        e.effectYOffset = yOffset;
        effects.Add(e);
        return e;
    }
}
