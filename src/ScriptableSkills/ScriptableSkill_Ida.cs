/*
 * Runs a two-element hero whose stance switches between Fire and Ice. IdaSkillSupport sets the
 * stance through the controller's entity and tints the hero. HotAndColdTemper listens to
 * auto-attacks and adds a named stack boost to enemies, picking Fire or Ice by stance and clearing
 * the previous target's boost when the target changes. The Fire skills set the ActivationTime of
 * the skill four ids higher and switch the hero to Ice, while RainOfFrost sets the one four ids
 * lower and switches back to Fire. Each hit scales with how many stacks the target carries.
 */
using Assets._Controllable._EntityPreferences;
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class IdaSkillSupport
    {
        /// <summary>
        /// The stance is written through Controller.Entity, and the tint is applied to the hero's
        /// local entity visual.
        /// </summary>
        public static void SwitchToFire(IHeroControllable hero)
        {
            ((IHeroControllable) hero.Controller.Entity).Stance = (int) ElementStance.Fire;
            hero.LocalEntity.EntityVisual.SetSpecialColor(Color.red);
        }

        public static void SwitchToIce(IHeroControllable hero)
        {
            ((IHeroControllable) hero.Controller.Entity).Stance = (int) ElementStance.Ice;
            hero.LocalEntity.EntityVisual.SetSpecialColor(new Color(0, 0.7098039f, 1, 1));
        }
    }

    public class HotAndColdTemper : ScriptableSkill
    {
        /// <summary>
        /// Starts as the hero itself, so it is never null when OnAutoAttack or the state handler
        /// first use it.
        /// </summary>
        private IEntityControllable lastTarget = null;
        public override void Initialize(string[] commands, Skill skillParent)
        {
            // The auto-attack handler is removed before it is added, so repeated Initialize calls
            // leave a single subscription.
            base.Initialize(commands, skillParent);

			((Hero) hero.LocalEntity).OnAutoAttackRelease -= OnAutoAttack;
            ((Hero) hero.LocalEntity).OnAutoAttackRelease += OnAutoAttack;
            ((Hero) hero.LocalEntity).onStateChanged += delegate(EntityState before, EntityState after, IEntityControllable entity)
            {
                // When the hero leaves the Cast state, the stack boost on the last attacked target
                // is removed, and on death the stance goes back to Fire.
                if (before == EntityState.Cast)
                {
                    var b = new EntityBoost(1, false, BoostType.None, 4, hero, skillParent, "Burning Freezing", skillParent.NameHashCode + 10, 2);
                    lastTarget.OnBoostRemove(b);
                }
                if (after == EntityState.Dead)
                {
                    IdaSkillSupport.SwitchToFire(hero);
                }
                
            };
            // The initial tint matches the Fire stance used after death.
            hero.LocalEntity.EntityVisual.SetSpecialColor(Color.red);
            lastTarget = hero;
        }

        public void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            // Only auto-attacks on enemies, made while the hero is in the Attack state, add
            // stacks, and spawned units are skipped.
            if (target != null && target.EntityTeam != hero.EntityTeam && hero.State == EntityState.Attack && target.EntityType != EType.Spawn)
            {
                // The stack name follows the current stance and is also the name that the Pillar
                // and Rain skills count.
                var name = hero.Stance == (int) ElementStance.Fire ? "Burning Ember" : "Freezing Pearls";
                var b = new EntityBoost(1, false, BoostType.None, 4, hero, skillParent, name, skillParent.NameHashCode + 10, 2);
                target.Controller.HandleEntityBoost(b);
                var s = GetStackCount(name, target.NonEffectBoosts);
                // The stack visual is created only when the first stack appears on a target.
                if (s == 1)
                {
                    EffectManager.CreateStack(name, target);
                }
                // Switching targets removes the boost from the previous target, so only one enemy
                // carries this skill's stacks at a time.
                if (lastTarget.Id != target.Id)
                {
                    lastTarget.OnBoostRemove(b);
                    lastTarget = target;
                }
            }
        }
    }

    public class PillarOfFire : ScriptableSkill
    {
        private string dmgStr;
        private EntityBoost moveBoost;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
            moveBoost = new EntityBoost(0.4f, true, BoostType.MSpeed, 2, hero, skillParent);
        }

        public override bool Activate(IEntityControllable target)
        {
            // Records the current server time as the ActivationTime of the paired skill four ids
            // higher.
            hero.GetSkill(skillParent.MyId + 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
            hero.Controller.HandleEntityBoost(moveBoost);
            IdaSkillSupport.SwitchToIce(hero);
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (target.EntityTeam == hero.EntityTeam)
            {
                return;
            }
            var c = GetStackCount("Ember", target.NonEffectBoosts);
            var dmg = CalcStr(dmgStr);
            // Each Ember stack adds 10%, so 3 stacks multiply the damage by 1.3 before AP scaling.
            dmg *= 1 + 0.1f*c;
            dmg = ScaleToAP(dmg);
            target.Controller.HandleHit(dmg, hero, skillParent);
        }
    }

    public class RainOfFrost : ScriptableSkill
    {
        private string dmgStr;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
        }

        public override bool Activate(IEntityControllable target)
        {
            // The paired skill sits four ids lower, the reverse of the Fire skills.
            hero.GetSkill(skillParent.MyId - 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
            IdaSkillSupport.SwitchToFire(hero);
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (target.EntityTeam == hero.EntityTeam)
            {
                return;
            }
            var dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            var c = GetStackCount("Pearl", target.NonEffectBoosts);
            // The base value of -0.4 is replaced below for every entity the blast hits.
            var r = new EntityBoost(-0.4f, false, BoostType.MSpeed, 2, hero, skillParent);
            // The slow and the damage apply to enemies within radius 2 around the target hit, and
            // that target is included when the search returns it.
            var enList = QTree.QuadTreeFinder.FindCircle(new Vector2(target.Position.x, target.Position.z), 2);
            foreach (Assets._Controllable.BasicEntity.Entity e in enList)
            {
                if (e.EntityTeam != hero.EntityTeam && e.IsTargetable)
                {
                    try
                    {
                        // The slow grows with the Pearl stacks on the first target: with 2 stacks
                        // it is -(0.5 + 0.4) = -0.9. If applying it throws, the exception is
                        // ignored and the damage below still lands.
                        r.val = -(0.5f + 0.2f*c);
                        e.Controller.HandleEntityBoost(r);
                    }
                    catch
                    {
                    }
                    e.Controller.HandleHit(dmg, hero, skillParent);
                }
            }
        }
    }

    public class BlazingTrail : ScriptableSkill
    {
        private Vector3 end;

        private string dmgStr;

        private float dmg;

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = commands[0];
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            // A speed bonus of 5% of the current move speed lasts for the skill's cooldown, for
            // example +0.2 on a speed of 4.
            var boost = new EntityBoost(hero.MoveSpeed*0.05f, true, BoostType.MSpeed, skillParent.CoolDown, hero, skillParent);
            hero.Controller.HandleEntityBoost(boost);
            hero.Controller.SlideToPosition(end, 0.2f);
            // Damage is fixed at activation and reused for every target the trail hits.
            dmg = CalcStr(dmgStr);
            dmg = ScaleToAP(dmg);
            this.end = end;
            hero.GetSkill(skillParent.MyId + 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
            IdaSkillSupport.SwitchToIce(hero);
            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (target.EntityTeam == hero.EntityTeam)
            {
                return;
            }
            var c = GetStackCount("Ember", target.NonEffectBoosts);
            // With 2 Ember stacks a hit of 100 becomes 120.
            var finalDmg = dmg*(1 + 0.1f*c);
            target.Controller.HandleHit(finalDmg, hero, skillParent);
        }
    }
}
