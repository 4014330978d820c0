/*
 * Describes a timed, stackable boost with a value, a type, an owner and an optional skill. Ids
 * come from a shared counter unless one is forced, and equality matches id and type. This lets a
 * copy that keeps its source's id equal the source. Restart starts the timer from the current
 * Unity time and resets the stack count. Icon and Name fall back to the skill when their own
 * fields are empty.
 */
using Assets._Controllable.BasicEntity;
using System;
using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
    [Serializable]
    public class EntityBoost : IEquatable<EntityBoost>
    {
        public float val;
        public bool isPositive;
        public BoostType type;
        public float activeTime;
        public int stackCount;
        public int maxStackCount = 1;
        public string name = String.Empty;
        public Texture2D boostIcon;
        public readonly int id;
        /// <summary>
        /// Each parameterless construction, and each construction with forcedId -1, takes its
        /// current value and then increments it.
        /// </summary>
        private static int boostCounter = 0;

        private IAttackerControllable owner;

        private Skill skill;

        /// <summary>
        /// Restart is not called here, so DeactivationTime and stackCount stay 0 until it is.
        /// </summary>
        public EntityBoost()
        {
            this.id = boostCounter++;
        }

        /// <summary>
        /// Keeps the source's id, owner and skill, but the timer restarts from now and stackCount
        /// goes back to 1.
        /// </summary>
        public EntityBoost(EntityBoost source) : this(source.val, source.isPositive, source.type, source.activeTime, source.owner, source.skill, source.name, source.id, source.maxStackCount) {
            boostIcon = source.boostIcon;
        }

        public EntityBoost(float value, bool isPositive, BoostType type, float activeTime, IAttackerControllable owner, Skill skill = null, string name = "", int forcedId = -1, int maxStackCount = 1)
        {
            val = value;
            this.isPositive = isPositive;
            this.type = type;
            this.activeTime = activeTime;
            this.owner = owner;
            this.skill = skill;
            this.name = name;
            this.maxStackCount = maxStackCount;
            Restart();
            // -1 means no forced id, so the next counter value is drawn.
            if (forcedId == -1)
            {
                id = boostCounter++;
            }
            else
            {
                id = forcedId;
            }
        }

        public float DeactivationTime { get; set; }

        public void Restart()
        {
            // Example: with Time.time at 10 and activeTime 5, the boost deactivates at 15.
            DeactivationTime = Time.time + activeTime;
            // Stunned and Silenced always end with val 1, whatever value was passed in.
            if(type == BoostType.Stunned || (type == BoostType.Silenced))
            {
                val = 1f;
            }
            stackCount = 1;
        }

        public IAttackerControllable Owner { get { return owner; } set { owner = value; } }
        public Skill Skill { get { return skill; } }
        public Texture2D Icon
        {
            get
            {
                if (boostIcon != null)
                {
                    return boostIcon;
                }
                if (skill != null)
                {
                    return skill.Icon;
                }
                return null;
            }
        }
        public string Name {
            get {
                if (name.Length > 0)
                {
                    return name;
                }
                if (skill)
                {
                    return skill.SkillName;
                }
                return string.Empty;
            }
        }

        public bool Equals(EntityBoost other)
        {
            // Delegates to the == operator, so a null other gives false.
            return (this == other);
        }

        public override bool Equals(System.Object obj)
        {
            return Equals(obj as EntityBoost);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(EntityBoost boost1, EntityBoost boost2)
        {
            // This also covers both arguments being null.
            if (object.ReferenceEquals(boost1, boost2))
            {
                return true;
            }

            // Casting to object keeps these null checks from calling this operator again.
            if (((object)boost1 == null) || ((object)boost2 == null))
            {
                return false;
            }

            // Both id and type must match. The same id with a different type counts as unequal.
            return (boost1.id == boost2.id && boost1.type == boost2.type);
        }

        public static bool operator !=(EntityBoost boost1, EntityBoost boost2)
        {
            return !(boost1 == boost2);
        }
    }
}
