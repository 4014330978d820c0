using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Network.Sender.BasicEntity;
using UnityEngine;

/// <summary>
/// Master side of a healing tower (a fountain): once a second it hurts the enemies in its area and
/// gives its boosts to the allies there, as its slave shows. The heals given to each team are
/// counted for the deathmatch tie-break.
/// </summary>
public class HealingTowerMasterController : AttackerMasterController
{
    public static int EastHealsCounter;
    public static int WestHealsCounter;

    private Vector2[] catchPoints;

    public override IEntityControllable Entity { get { return HealingTower; } }
    protected override IAttackerControllable Attacker { get { return HealingTower; } }

    protected IHealingTowerControllable HealingTower { get; set; }

    public override void Initialize()
    {
        var tower = GetEntityComponent<Assets._Controllable.HealingTower.HealingTower>();
        HealingTower = tower;
        if (NetworkManager.instance.isMultiplayer)
            tower.Sender = new AttackerSender(tower);

        base.Initialize();

        // The tower works through its area, not through attacks.
        HealingTower.IsAutoTargetEnabled = false;
        EastHealsCounter = 0;
        WestHealsCounter = 0;

        // Catch point positions are flattened to x/z; with no transforms a square area is used.
        Transform[] transforms = tower.targetsCatchPoints;
        if (transforms.Length > 0)
        {
            catchPoints = new Vector2[transforms.Length];
            for (int i = 0; i < transforms.Length; i++)
                catchPoints[i] = new Vector2(transforms[i].position.x, transforms[i].position.z);
        }
    }

    public override bool UpdateRegen()
    {
        if (!base.UpdateRegen())
            return false;

        var h = (Assets._Controllable.HealingTower.HealingTower)HealingTower.LocalEntity;
        List<Entity> entitiesInArea = catchPoints == null
            ? QTree.QuadTreeFinder.FindRect(h.Position.x - h.skillAura.ExplosionRange, h.Position.z - h.skillAura.ExplosionRange,
                h.skillAura.ExplosionRange * 2, h.skillAura.ExplosionRange * 2)
            : QTree.QuadTreeFinder.FindInPoly(catchPoints);

        foreach (Entity e in entitiesInArea)
        {
            if (!e.IsTargetable)
                continue;

            // A neutral tower hurts nobody; others take 30% of their max life plus their regen.
            if (e.EntityTeam != h.EntityTeam && h.EntityTeam != Team.Jungle)
            {
                e.Controller.HandleHit(e.MaxLife * 0.3f + e.LifeRegen, HealingTower, null);
                if (h.enemyBoosts == null)
                    Debug.LogError("Null enemy boosts for healing tower");
                else
                    e.Controller.HandleEntityBoosts(h.enemyBoosts);
            }
            else if ((h.EntityTeam == Team.Jungle && e.State != EntityState.Attack) || e.EntityTeam == h.EntityTeam)
            {
                if (h.boosts == null)
                {
                    Debug.LogError("Null ally boosts for healing tower");
                    continue;
                }

                e.Controller.HandleEntityBoosts(h.boosts);
                if (!e.IsHero)
                    continue;

                var hero = (Hero)e;
                // Heroes that have not attacked or cast since their last death are also protected.
                if (hero.LastDeathTime > hero.LastAttackTime && hero.LastDeathTime > hero.LastCastTime)
                    e.Controller.HandleEntityBoosts(h.invulerabilityBoosts);

                if (hero.EntityTeam == Team.East)
                    EastHealsCounter++;
                else if (hero.EntityTeam == Team.West)
                    WestHealsCounter++;
            }
        }
        return true;
    }
}
