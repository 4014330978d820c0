/*
 * Holds the tokens that ability formulas are built from: binary operators, values read from the
 * formula's owner or skill, and a function. Each token keeps the InterpretationData it was built
 * with and reads it only when it is evaluated, so one parsed formula gives current numbers each
 * time. Operators supply a result from two operands plus a precedence, and power also an
 * associativity. Values read their number through the Value getter. The function gets its
 * arguments as a float array.
 */
namespace AbilityCalculator
{
    using System;

    using Assets._Controllable.BasicEntity;

    class Multiplication : OperatorBase
    {
        public Multiplication(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// Plain float product with no rounding or clamping, so 2.5 * 4 gives 10.
        /// </summary>
        public override float Calculate(float left, float right)
        {
            return left * right;
        }

        public override int Precedence
        {
            get
            {
                return 2;
            }
        }
    }

    class Division : OperatorBase
    {
        public Division(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// Float division does not throw on a zero divisor: 5 / 0 gives positive infinity and 0 / 0
        /// gives NaN, and either flows on into the rest of the formula.
        /// </summary>
        public override float Calculate(float left, float right)
        {
            return left / right;
        }

        public override int Precedence
        {
            get
            {
                return 2;
            }
        }
    }

    class Power : OperatorBase
    {
        public Power(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// The power is worked out in double and cast back to float. A negative base with a
        /// fractional exponent, such as (-8)^(1/3), yields NaN.
        /// </summary>
        public override float Calculate(float left, float right)
        {
            return (float)Math.Pow(left, right);
        }

        /// <summary>
        /// Ranks above multiplication and division, which both stand at 2.
        /// </summary>
        public override int Precedence
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// Right associativity means a chain such as 2^3^2 groups as 2^(3^2) = 512, not (2^3)^2 =
        /// 64.
        /// </summary>
        public override Associativity Associativity
        {
            get
            {
                return Associativity.Right;
            }
        }
    }

    /// <summary>
    /// A statistic of the formula's owner; 0 when there is no owner or it has no such statistic.
    /// </summary>
    abstract class OwnerValue<T> : AbilityValue where T : class
    {
        protected OwnerValue(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// Called only with a non-null owner that already has the interface T.
        /// </summary>
        protected abstract float Read(T owner);

        public override float Value
        {
            get
            {
                // The 'as' cast gives null both when there is no owner and when the owner lacks T.
                // For example, Mana on an owner that is not an IHeroControllable reads 0 rather
                // than throwing.
                T owner = this.data.owner as T;
                return owner != null ? this.Read(owner) : 0f;
            }
        }
    }

    class Armor : OwnerValue<IEntityControllable>
    {
        public Armor(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.Armor; }
    }

    class Attack : OwnerValue<IAttackerControllable>
    {
        public Attack(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IAttackerControllable owner) { return owner.Damage; }
    }

    class Life : OwnerValue<IEntityControllable>
    {
        public Life(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.Life; }
    }

    class MaxLife : OwnerValue<IEntityControllable>
    {
        public MaxLife(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.MaxLife; }
    }

    class LifeRegen : OwnerValue<IEntityControllable>
    {
        public LifeRegen(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.LifeRegen; }
    }

    class MagicResist : OwnerValue<IEntityControllable>
    {
        public MagicResist(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.MagicResistance; }
    }

    class Level : OwnerValue<IEntityControllable>
    {
        public Level(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IEntityControllable owner) { return owner.Lvl; }
    }

    class MSpeed : OwnerValue<IMoverControllable>
    {
        public MSpeed(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IMoverControllable owner) { return owner.MoveSpeed; }
    }

    class ASpeed : OwnerValue<IAttackerControllable>
    {
        public ASpeed(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IAttackerControllable owner) { return owner.AttackSpeed; }
    }

    class Mana : OwnerValue<IHeroControllable>
    {
        public Mana(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IHeroControllable owner) { return owner.Mana; }
    }

    class MaxMana : OwnerValue<IHeroControllable>
    {
        public MaxMana(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IHeroControllable owner) { return owner.MaxMana; }
    }

    class ManaRegen : OwnerValue<IHeroControllable>
    {
        public ManaRegen(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IHeroControllable owner) { return owner.ManaRegen; }
    }

    class AbilityPower : OwnerValue<IHeroControllable>
    {
        public AbilityPower(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IHeroControllable owner) { return owner.AbilityPower; }
    }

    class Kills : OwnerValue<IHeroControllable>
    {
        public Kills(string value, InterpretationData data) : base(value, data) { }
        /// <summary>
        /// Kills and Deaths come from the hero's Score, not from the hero itself.
        /// </summary>
        protected override float Read(IHeroControllable owner) { return owner.Score.Kills; }
    }

    class Deaths : OwnerValue<IHeroControllable>
    {
        public Deaths(string value, InterpretationData data) : base(value, data) { }
        protected override float Read(IHeroControllable owner) { return owner.Score.Deaths; }
    }

    /// <summary>
    /// Max life of the owner's attack target, 0 without one.
    /// </summary>
    class TargetMaxLife : OwnerValue<IAttackerControllable>
    {
        public TargetMaxLife(string value, InterpretationData data) : base(value, data) { }
        /// <summary>
        /// Only the owner being an attacker is checked by the base class, so the target is checked
        /// here separately.
        /// </summary>
        protected override float Read(IAttackerControllable owner) { return owner.AttackTarget != null ? owner.AttackTarget.MaxLife : 0f; }
    }

    /// <summary>
    /// The level that also picks the ':' alternatives.
    /// </summary>
    class SkillLevel : AbilityValue
    {
        public SkillLevel(string value, InterpretationData data) : base(value, data)
        {
        }

        public override float Value
        {
            get
            {
                // Prefers the skill's own level. With no skill in the data, the level comes from
                // descriptionStatsData instead.
                return this.data.skill != null ? this.data.skill.Level : this.data.descriptionStatsData.Level;
            }
        }
    }

    /// <summary>
    /// skillcustomdata(n): the change that the player's choice for customization n makes, as
    /// Skill.GetCustomizationValue gives it.
    /// </summary>
    class SkillCustomizationData : AbilityFunction
    {
        public SkillCustomizationData(string value, InterpretationData data) : base(value, data)
        {
        }

        public override float Calculate(params float[] args)
        {
            // The first argument is cast to int, which cuts toward zero, so skillcustomdata(1.9)
            // asks for customization 1. Any further arguments are not read, and data.skill is
            // dereferenced without a null check.
            return this.data.skill.GetCustomizationValue((int)args[0]);
        }
    }
}
