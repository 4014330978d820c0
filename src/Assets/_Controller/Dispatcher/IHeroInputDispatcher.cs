/*
 * Contract that turns a hero player's input into actions: moving to a point or object, attacking
 * or following, using skills and items, buying, picking up drops, teleporting, raising a skill
 * slot's level and cycling attack targets by entity type. It also exposes the controlled hero, the
 * player and an empty SkillParams value.
 */
using Assets._Client;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Controller.Dispatcher
{
    public interface IHeroInputDispatcher
    {
        void Initialize();
        IHeroControllable Hero { get; }
        IPlayer Player { get; }
        SkillParams EmptySkillParams { get; }
        void MoveToPositionOnMap(Vector3 pos);
        void MoveToObjectOnMap(GameObject gameObject);
        void AttackOrFollow(Entity entity, bool b = true);
        void RemoveSkillInQueue();
        /// <summary>
        /// A call with only a skill picks this overload, since only it gives the second parameter a
        /// default.
        /// </summary>
        void UseSkill(Skill skill, SkillParams param = null);

        /// <summary>
        /// The obsolete overloads still compile, each with a warning naming UseSkill with
        /// SkillParams.
        /// </summary>
        [System.Obsolete("Use UseSkill(Skill skill, SkillParams param = null)")]
        void UseSkill(Skill skill, IEntityControllable target);

        [System.Obsolete("Use UseSkill(Skill skill, SkillParams param = null)")]
        void UsePositionSkill(Skill skill, Vector3 targetPosition);
        
        [System.Obsolete("Use UseSkill(Skill skill, SkillParams param = null)")]
        void UseDrawedLineSkillOrAreaTarget(Skill skill, Vector3 beg, Vector3 end);

        [System.Obsolete("Use UseSkill(Skill skill, SkillParams param = null)")]
        void UseDrawedCurveSkill(Skill skill, System.Collections.Generic.List<Vector3> points);

        void PickUpDrop(Drop drop);
        void OnJoystickMove();
        void Teleport();
        void IncreaseSkillLvl(int skillSlot);
        void AttackNextTarget(EType targetType);
        /// <summary>
        /// BuyItem and UseItem report success as a bool.
        /// </summary>
        bool BuyItem(Id id, VendorEntity vendor);
        bool UseItem(Id id, int slotId, SkillParams param = null);
        void UpdateDispatcher();
    }
}
