/*
 * Once per second, and only on the game master, teleports heroes of the configured team that stand
 * inside this object's area to target. The radius is the larger of the object's world x and z
 * scale, so a scale of (4,1,6) gives 6. Only living heroes whose controller is master here and
 * that are running or standing still are moved. Subclasses override TryTeleportUnits to choose
 * target before calling this one.
 */
using UnityEngine;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using QTree;

public class TransportTeleport : MonoBehaviour
{
    public Vector3 target;
    public Team team;
    float updateInterval = 1f;
    float lastUpdateTime;
    Transform trans;
    float radius;
    protected virtual void Start()
    {
        trans = transform;
        radius = Mathf.Max(trans.lossyScale.x, trans.lossyScale.z);
    }

    void Update()
    {
        if (lastUpdateTime + updateInterval < Time.time)
        {
            lastUpdateTime = Time.time;
            TryTeleportUnits();
        }
    }
    
    protected virtual void TryTeleportUnits()
    {
        if (!NetworkManager.IsGameMaster)
        {
            return;
        }
        // The circle is searched on the x–z plane around the object's position.
        var minions = QuadTreeFinder.FindCircle(new Vector2(trans.position.x,trans.position.z), radius);
        for (int i = 0; i < minions.Count; i++)
        {
            if (minions[i].EntityType == EType.Hero)
            {
                var hero = minions[i] as Hero;
                if (hero.EntityTeam != team) continue;
                if(hero.IsAlive && hero.Controller.IsEntityMaster)
                if (hero.State == EntityState.Run || hero.State == EntityState.Stay)
                {
                    (hero.Controller as HeroMasterController).Teleport(target, 2f);
                }
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(target, 0.5f);
    }
}
