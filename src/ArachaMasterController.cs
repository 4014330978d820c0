/*
 * When a hit leaves the monster at zero life, this handler puts its life back to one point but
 * still records the kill: it stores the last hitter and the hit time, computes the killer,
 * notifies other entities and raises the death event.
 */
using System.Linq;
using UnityEngine;

class ArachaMasterController : MonsterMasterController
{
    public override void Initialize()
    {
        base.Initialize();
        // This subscribes after base.Initialize, so Entity already returns the Monster that the
        // base controller looked up.
        onHandleHit += ArachaAIController_onHandleHit;
    }

    void ArachaAIController_onHandleHit(float dmg, Assets._Controllable.BasicEntity.IAttackerControllable attacker, Skill skill)
    {
        // Life is a float, so zero is tested with Approximately rather than ==.
        if (Mathf.Approximately(Entity.Life, 0)) //Entity dead!
        {
            Entity.LostLife = Entity.MaxLife - 1; //will set the life to 1
            Entity.LastHitter = attacker;
            Entity.LastHitTime = Time.time;
            // LastHitter and LastHitTime are set first, so ComputeLastKiller runs with this hit
            // already recorded.
            Entity.Killer = Entity.ComputeLastKiller();

            // Only heroes pass their HitList. Every other entity type passes an empty sequence.
            Singleton<EntityManager>.instance.NotifyEntitiesAboutDeath(Entity,
                                                                       Entity.Killer,
                                                                       Entity.EntityType == Assets._Controllable.BasicEntity.EType.Hero
                                                                              ? Entity.Cast<Hero>().HitList
                                                                              : Enumerable.Empty<Assets._Controllable.BasicEntity.HitInfo>());

            Entity.FireOnDeath();
        }
    }
}
