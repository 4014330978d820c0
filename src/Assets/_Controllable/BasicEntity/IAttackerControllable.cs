/*
 * Contract for entities that attack and cast skills, extending IEntityControllable with attack
 * speed, damage and range and their base and boosted parts, status flags such as stun, silence or
 * disarm, the current attack target and mode, and skill lookup and use. AttackMode and
 * AttackPowerType are byte enums for manual versus automatic attacking and physical versus magic
 * power.
 */
using System.Collections.Generic;
using Assets._Controller.Dispatcher;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace Assets._Controllable.BasicEntity
{
    public enum AttackMode : byte
    {
        Manual,
        Auto
    }

    public enum AttackPowerType : byte
    {
        Physic,
        Magic
    }

    public interface IAttackerControllable : IEntityControllable
    {
        float AttackSpeed { get; }
        float AttackSpeedBoostValue { get; }
        float AttackSpeedBase { get; }
        float AttackInterval { get; }
        float AttackRange { get; }

        float Damage { get; }
        float DamageBase { get; }
        float DamageBoostValue { get; }
        List<EntityBoost> DamageBoosts { get; }

        float Distortion { get; }
        float Expertise { get; }
        float Vampirism { get; }
        float CooldownReduction { get; }

        bool IsBlind { get; }
        bool IsConfused { get; }
        bool IsDisarmed { get; }
        bool IsWorldBaned { get; }

        BulletEffect SimpleAttackBullet { get; set; }

        float LastAttackTime { get; }

        bool IsAutoTargetEnabled { get; set; }

        bool IsStunned { get; }
        bool IsSilenced { get; }

        /// <summary>
        /// Setter-only companion of AttackTarget; this contract gives it no getter.
        /// </summary>
        IEntityControllable AttackTargetNonSync { set; }
        IEntityControllable AttackTarget { get; set; }
        bool HasAttackTarget { get; }
        bool HasInAttackRange(IEntityControllable target, float margin = 0);
        AttackMode AttackMode { get; set; }
        void UseSkill(Skill skill, SkillParams param = null, bool send = true);
        /// <summary>
        /// FindSkillId and GetSkill map between a Skill and its integer id.
        /// </summary>
        int FindSkillId(Skill skill);
        Skill GetSkill(int skillId);

        Skill LastCastedSkill { get; set; }
        bool IsCastingBlockedByBoostsOrDeath { get; }

        AttackPowerType PowerType { get; }
        WeaponType WeaponType { get; }
    }
}
