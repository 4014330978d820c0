/*
 * A thrown-sword skill with a follow-up strike and a passive counterattack. Activate precomputes
 * damage and clears the victim. OnBulletHit damages, slows, bleeds and armor-reduces the first
 * enemy hero the projectile hits, then subscribes OnAutoAttack to the hero's auto-attack release.
 * The next auto-attack on that victim within five seconds then pulls the sword out for dmg2.
 * PostInitialize applies customization and subscribes OnHandleHit, which lets the hero strike back
 * at nearby attackers by chance.
 */
using System;
using UnityEngine;
using Assets._Common;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    public class SwordThrow : ScriptableSkill
    {
        private enum UsedFX
        {
            Blood = 0,
            PulloutBlood = 1
        }

        String dmgStr;
        String dmg2Str;
        String armorReduceStr;
        Vector3 beg;
        Vector3 end;

        float dmg;
        float dmg2;

        EntityBoost armorReduce;
        EntityBoost cripple;
        EntityBoost bleed;
        EntityBoost rangeReduce;

        /// <summary>
        /// The hero struck by the current throw; null means no victim has been hit yet or the
        /// follow-up strike is already spent.
        /// </summary>
        IHeroControllable victim;

        float customDmg;
        float customArmDebuffUptime;
        float customRange;

        float checkEndTime;


        public SwordThrow()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(0);
            dmg2Str = GetScriptableVal(1);
            armorReduceStr = GetScriptableVal(2);


            armorReduce = new EntityBoost(0,
                false,
                BoostType.Armor,
                5f,
                hero,
                skillParent);

            cripple = new EntityBoost(0,
                false,
                BoostType.MSpeed,
                3f,
                hero,
                skillParent);

            // Built with value 1 and reused unchanged, while the cripple amount is filled in per
            // victim inside OnBulletHit.
            bleed = new EntityBoost(1,
                false,
                BoostType.Bleeding,
                3f,
                hero,
                skillParent);
        }

        void InitCustomization()
        {
            customDmg = CustomizationValue(0) + 1;
            customArmDebuffUptime = CustomizationValue(1);
            customRange = CustomizationValue(2);

            // Both lines add to the current values, so each call stacks another increment;
            // PostInitialize calls this once.
            skillParent.Range += customRange;
            armorReduce.activeTime += customArmDebuffUptime;
        }

        public override bool Activate(Vector3 beg, Vector3 end)
        {
            this.beg = beg;
            this.end = end;

            dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
            dmg2 = ScaleToAP(CalcStr(dmg2Str)) * customDmg;
            
            // Negated so that the boost lowers the victim's armor.
            armorReduce.val = -CalcStr(armorReduceStr);

            // Clearing the victim lets OnBulletHit accept the first enemy hero this throw hits.
            victim = null;

            return true;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            // Only the first enemy hero per throw gets past this check; later hits, allies and
            // non-heroes skip the whole block.
            if(victim == null && target.EntityType == EType.Hero && target.EntityTeam != hero.EntityTeam)
            {
                victim = (IHeroControllable)target;
                target.Controller.HandleHit(dmg, hero, skillParent, false);

                // Halves the victim's speed: a base speed of 300 gives a boost of -150.
                cripple.val = -victim.MoveSpeedBaseValue * 0.5f;
                victim.Controller.HandleEntityBoost(cripple);
                victim.Controller.HandleEntityBoost(bleed);
                victim.Controller.HandleEntityBoost(armorReduce);

                // Opens a five-second window for the follow-up strike, which OnAutoAttack checks.
                checkEndTime = Time.time + 5;

                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Blood],
                    Singleton<EffectManager>.instance.trans, target.Position, Quaternion.identity);

                if (lastBullet)
                {
                    lastBullet.ForceExplode();
                }

                Hero localHero = (Hero)hero.LocalEntity;
                // Removing the handler before adding it keeps a single subscription, even if an
                // earlier throw left the handler attached.
                localHero.OnAutoAttackRelease -= new OnAutoAttack(OnAutoAttack);
                localHero.OnAutoAttackRelease += new OnAutoAttack(OnAutoAttack);
            }
        }

        void OnAutoAttack(IAttackerControllable attacker, IEntityControllable target)
        {
            // Unsubscribes once the window has passed, either hero is dead, or the follow-up has
            // already been used.
            if (checkEndTime < Time.time ||
                hero.State == EntityState.Dead ||
                victim == null ||
                victim.State == EntityState.Dead)
            {
                ((Hero)hero.LocalEntity).OnAutoAttackRelease -= new OnAutoAttack(OnAutoAttack);
                return;
            }

            // Auto-attacks on other targets are ignored, and the subscription stays in place.
            if (victim.Id != target.Id) return;

            if (!hero.IsStunned &&
                !hero.IsWorldBaned &&
                victim.IsTargetable &&
                hero.HasInRange(victim, 2))
            {
                hero.Trans.LookAt(victim.Position, Vector3.up);
                victim.Controller.HandleHit(dmg2, hero, skillParent, false);
                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.PulloutBlood],
                    Singleton<EffectManager>.instance.trans, victim.Position, Quaternion.identity);
                // Clearing the victim makes the follow-up fire only once, and the next auto-attack
                // takes the unsubscribe branch above.
                victim = null;
            }
        }

        public override void PostInitialize()
        {
            InitCustomization();           
            hero.Controller.onHandleHit += new OnHandleHit(OnHandleHit);
        }

        /// <summary>
        /// The dmg parameter is the incoming damage, and it hides the field of the same name.
        /// </summary>
        void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            if (hero.State == EntityState.Attack || hero.State == EntityState.Stay)
            {
                // Next(0, 100) yields 0 to 99, so the test below 25 passes for 25 of the 100
                // values: a 25% counter chance once the other conditions hold.
                if (attacker.EntityTeam != hero.EntityTeam &&
                    dmg > 5 &&
                    attacker.IsTargetable &&
                    attacker.IsMover &&
                    hero.HasInRange(attacker, 2) &&
                    hero.RandomGenerator.Next(0, 100) < 25)
                {
                    hero.Trans.LookAt(attacker.Position, Vector3.up);
                    attacker.Controller.HandleHit(hero.Damage, hero, skillParent, false);
                    hero.SetTemporaryAnimationState(1000000, 1, hero.AttackInterval);
                }
            }
        }
    }
}
