/*
 * Keeps a mana-shield spawn alive beside the hero and a mana regen boost refreshed, using two
 * self-rescheduling one-second loops started in OnEnableSkill. UpdateManaShield spawns a new
 * shield whenever there is none or the last one is dead. The spawn callback OnManaShieldCreate
 * stores the shield, registers a damage redirection to it on the hero's controller, and hooks the
 * shield's hits to play an effect. OnSkillDestroy ends the current shield with a large negative
 * support call.
 */
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Manager;
using UnityEngine;
using Assets._Controller;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
    public class DefenseItem2Tier2Skill : ScriptableSkill
    {
        enum UsedFx
        {
            SHIELD_HIT = 0
        }
        float _damageReduction = 0.5f;
        float _regenRatio = 1.0f;
        ISpawnControllable manaShield;
        EntityBoost _manaRegenBoost;
        public DefenseItem2Tier2Skill()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            // The duration of 1 matches the one-second RegenBoost loop that reapplies this boost.
            _manaRegenBoost = new EntityBoost(0, true, BoostType.ManaRegen, 1f, hero, skillParent, skillParent.name, skillParent.NameHashCode + 342);

        }
        public override void OnEnableSkill(Skill skill)
        {
            base.OnEnableSkill(skill);
            // Starts the regeneration loop at once. The shield check runs every second, starting
            // after 1 second.
            RegenBoost();
            skillParent.RunFunAfterTime(UpdateManaShield, 1f);
        }

        public override void OnSkillDestroy()
        {
            base.OnSkillDestroy();
            if (manaShield != null && manaShield.Controller != null)
            {
                manaShield.Controller.HandleSupport(-100000, hero, skillParent);
            }
            else
            {
                Debug.LogWarning("DefenseItem2Tier2Skill.OnSkillDestroy() want to use manaShield but it is null!");
            }
        }

        void UpdateManaShield()
        {
            if (manaShield == null || manaShield.State == EntityState.Dead)
            {
                // manaShield is assigned both from CreateSpawn's result and inside
                // OnManaShieldCreate.
                manaShield = SpawnManager.instance.CreateSpawn(skillParent, hero.Position, skillParent.skillData.usedSpawns[0], OnManaShieldCreate);
                if (manaShield != null)
                {
                    // The shield gets the hero's id as its only command.
                    manaShield.Commands = new string[] { hero.Id.ToString() };
                }
            }
            skillParent.RunFunAfterTime(UpdateManaShield, 1f);
        }
        public void OnManaShieldCreate(ISpawnControllable shield)
        {
            manaShield = shield;
            DamageRedirectInfo redirectDmg = new DamageRedirectInfo();
            // The redirected damage share and its mana cost are set as literals here, 0.5 and 2.5.
            redirectDmg.dmgFactor = 0.5f;
            redirectDmg.manaCost = 2.5f;
            redirectDmg.target = manaShield;
            hero.Controller.AddDamageRedirection(redirectDmg);
            manaShield.Controller.onHandleHit += OnShieldHit;
        }
        void OnShieldHit(float dmg, IAttackerControllable attacker, Skill skill)
        {
            // The effect plays only for hits above 1 damage, and at the hero rather than at the
            // shield.
            if (dmg > 1f)
            {
                EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.SHIELD_HIT], hero.Trans, hero.Position, hero.Rotation);
            }
        }

        void RegenBoost()
        {
            // The boost equals the hero's current ManaRegen times _regenRatio: at ratio 1.0, a
            // regen of 4 gives a boost of 4.
            _manaRegenBoost.val = hero.ManaRegen * _regenRatio;
            hero.Controller.HandleEntityBoost(_manaRegenBoost);
            skillParent.RunFunAfterTime(RegenBoost, 1f);

        }
    }
}
