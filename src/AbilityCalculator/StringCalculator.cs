/*
 * Defines the token types and the factory that turn pieces of an ability formula string into
 * objects: numbers, operators, functions, brackets and level separators.
 * AbilityTokenFactory.GetToken looks up an exact piece of text in its registry of token types and
 * falls back to a number pattern. It builds the token with the InterpretationData of the current
 * evaluation. Every token keeps its source text and that shared InterpretationData, which supplies
 * either the live owner and skill or, for descriptions, a stored level. Separators and left
 * brackets carry a level and the position of the next separator, from which ToSkip tells how far
 * to skip when the level is not the current one.
 */
namespace AbilityCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Assets._Controllable.BasicEntity;
    using UnityEngine;
    using global::React;

    /// <summary>
    /// Base for functions applied to OperandsCount operands, which Calculate receives as the args
    /// array.
    /// </summary>
    abstract class AbilityFunction : AbilityToken
    {
        public AbilityFunction(string value, InterpretationData data) : base(value, data)
        {
        }

        public abstract float Calculate(params float[] args);

        /// <summary>
        /// Specifies the number of operands needed to calculate this <see cref="AbilityFunction"/>.
        /// </summary>
        public virtual int OperandsCount
        {
            get
            {
                // One operand unless an inheritor overrides this.
                return 1;
            }
        }
    }

    /// <summary>
    /// Common base of every token; it stores the text the token was built from and the evaluation
    /// context, both fixed at construction.
    /// </summary>
    public abstract class AbilityToken
    {

        protected readonly string entry;
        protected readonly InterpretationData data;
        public AbilityToken(string entry, InterpretationData data)
        {
            this.entry = entry;
            this.data = data;
        }
    }

    /// <summary>
    /// Evaluation context shared by the tokens of one formula. Either owner and skill are set, for
    /// a live calculation, or descriptionStatsData is set, for text shown without a running skill;
    /// the constructor used decides which.
    /// </summary>
    public class InterpretationData
    {
        public IEntityControllable owner;
        public Skill skill;
        public DescriptionStatsData descriptionStatsData;

        public InterpretationData()
        {
        }
        public InterpretationData(IEntityControllable owner, Skill skill)
        {
            this.owner = owner;
            this.skill = skill;
        }

        public InterpretationData(DescriptionStatsData descriptionStatsData)
        {
            this.descriptionStatsData = descriptionStatsData;
        }
    }

    /// <summary>
    /// Holds the level used when a formula is evaluated from description data instead of a live
    /// skill.
    /// </summary>
    public class DescriptionStatsData
    {
        public int Level;

        public DescriptionStatsData()
        {

        }
    }

    /// <summary>
    /// Opening bracket that also acts as a separator; LastSeparator starts out referring to the
    /// bracket itself.
    /// </summary>
    internal class LeftBracket : Separator
    {
        public Separator LastSeparator;

        public LeftBracket(string value, InterpretationData data) : base(value, data)
        {
            this.LastSeparator = this;
        }

        public override int ToSkip
        {
            get
            {
                // A bracket whose LastSeparator still refers to itself skips nothing whatever the
                // level; once LastSeparator refers to another separator, the level comparison from
                // Separator.ToSkip applies.
                return ReferenceEquals(this.LastSeparator, this) ? 0 : base.ToSkip;
            }
        }
    }

    /// <summary>
    /// Level boundary token, registered for ':'. Level is compared with the current level in ToSkip
    /// and defaults to 1, and NextSeparator is the skip returned when they differ.
    /// </summary>
    internal class Separator : AbilityToken
    {
        public int Level = 1;

        public Separator(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// Settable from outside but readable only here, by ToSkip.
        /// </summary>
        public int NextSeparator { private get; set; }

        public int LastSeparatorPosition { get; set; }

        public virtual int ToSkip
        {
            get
            {
                // The current level comes from the skill when one is set, otherwise from
                // descriptionStatsData, so one of them must be present. Example: Level 2 with a
                // skill at level 2 gives 0; with the skill at level 3 it gives NextSeparator.
                if (this.Level == (this.data.skill != null ? this.data.skill.Level : this.data.descriptionStatsData.Level))
                    return 0;

                return this.NextSeparator;
            }
        }
    }

    /// <summary>
    /// Inheritors represent operators which are binary functions ie. take in a given number of arguments (two in this case).
    /// </summary>
    abstract class OperatorBase : AbilityToken
    {
        public OperatorBase(string value, InterpretationData data) : base(value, data)
        {
        }

        /// <summary>
        /// Specifies the binary function logic which should involve the <paramref name="left"/> and <paramref name="right"/>
        /// parameters as operands.
        /// </summary>
        public abstract float Calculate(float left, float right);

        /// <summary>
        /// Specifies the priority relative to other operators.
        /// </summary>
        public virtual int Precedence
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Operators are left-associative with precedence 1 unless an inheritor overrides these.
        /// </summary>
        public virtual Associativity Associativity
        {
            get
            {
                return Associativity.Left;
            }
        }
    }

    enum Associativity
    {
        Left, //calculations goes from left to right ex. 5+4+3 => done by the order of 5+4, next (5+4)+3
        Right //calculations goes from right to left ex. 2^2^3 => done by the order of 2^3, next 2^(2^3)
    }

    public class AbilityTokenFactory
    {
        /// <summary>
        /// Maps exact token text to the token type to construct. The dictionary uses default
        /// case-sensitive string keys, so 'armor' is found and 'Armor' is not.
        /// </summary>
        Dictionary<string, Type> RegisteredTokens;
        string[] patterns;

        public AbilityTokenFactory()
        {
            this.RegisteredTokens = new Dictionary<string, Type>();
            // Numbers are recognized with the current culture's decimal separator, escaped so that
            // '.' matches only itself in the pattern. With '.' as separator, '12', '12.' and
            // '12.5' match, while '.5' and '-3' don't, and '-' is registered as Subtraction.
            string decimalSeparatorDigit = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string decimalSeparatorDigitEsc = Regex.Escape(decimalSeparatorDigit);
            this.patterns = new string[]{ 
                   string.Format(@"^(\d+({0}\d*)?)$", decimalSeparatorDigitEsc)
                };
            this.RegisterToken<Addition>("+");
            this.RegisterToken<Subtraction>("-");
            this.RegisterToken<Multiplication>("*");
            this.RegisterToken<Division>("/");
            // Both slashes build a Division token.
            this.RegisterToken<Division>(@"\");

            this.RegisterToken<Power>("^");

            this.RegisterToken<Armor>("armor");
            this.RegisterToken<Attack>("attack");
            this.RegisterToken<Life>("life");
            this.RegisterToken<MaxLife>("maxlife");
            this.RegisterToken<Mana>("mana");
            this.RegisterToken<MaxMana>("maxmana");
            this.RegisterToken<MSpeed>("mspeed");
            this.RegisterToken<ASpeed>("aspeed");
            this.RegisterToken<LifeRegen>("liferegen");
            this.RegisterToken<MagicResist>("magicresist");
            this.RegisterToken<ManaRegen>("manaregen");
            this.RegisterToken<AbilityPower>("abilitypower");
            this.RegisterToken<Deaths>("deaths");
            this.RegisterToken<Kills>("kills");
            this.RegisterToken<Level>("level");
            this.RegisterToken<SkillLevel>("skilllevel");
            // Both spellings map to SkillLevel; RegisterToken rejects a duplicate key, not a
            // duplicate type.
            this.RegisterToken<SkillLevel>("skillevel");
            this.RegisterToken<SkillCustomizationData>("skillcustomdata");
            this.RegisterToken<TargetMaxLife>("targetmaxlife");

            // Each of the three bracket styles builds the same LeftBracket or RightBracket type,
            // so they are not told apart by type.
            this.RegisterToken<LeftBracket>("(");
            this.RegisterToken<LeftBracket>("[");
            this.RegisterToken<LeftBracket>("{");
            this.RegisterToken<RightBracket>(")");
            this.RegisterToken<RightBracket>("]");
            this.RegisterToken<RightBracket>("}");

            this.RegisterToken<Separator>(":");
        }

        public bool IsNumber(string str)
        {
            return this.patterns.Any(p => Regex.Match(str, p).Success);

        }

        /// <summary>
        /// Extracts an <see cref="AbilityToken"/> from a given string.
        /// </summary>
        /// <param name="exact">
        /// The string from which to extract the operator or function, or number.
        /// It should only contain one operator, number, or function.
        /// </param>
        /// <returns>
        /// An operator (OperatorBase), mathematical function (AbilityFunction), or a number (AbilityValue) matching
        /// <paramref name="exact"/>. If <paramref name="exact"/> isn't a known operator, function, or a number, null is returned.
        /// </returns>
        public AbilityToken GetToken(string exact, InterpretationData data)
        {
            // Default return value
            AbilityToken token = null;

            Type tokenType;
            // The registry is checked first, so registered text is never read as a number. Each
            // registered type needs a constructor taking (string, InterpretationData), because
            // Activator.CreateInstance passes exactly those two arguments.
            if (RegisteredTokens.TryGetValue(exact, out tokenType))
            {
                token = (AbilityToken)Activator.CreateInstance(tokenType, exact, data);
            }
            else if (IsNumber(exact))
            {
                token = (AbilityToken)Activator.CreateInstance(typeof(Number), exact, data);
            }


            // Null when the text is neither registered nor a number.
            return token;
        }

        private bool Match(string cand, params string[] names)
        {
            foreach (string name in names)
            {
                // Compares ignoring case under the invariant culture, unlike the registry lookup.
                if (name.Equals(cand, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        private void RegisterToken<T>(string name) where T : AbilityToken
        {
            // Registering the same text twice throws NotSupportedException, so each key maps to a
            // single type.
            if (this.RegisteredTokens.ContainsKey(name))
            {
                throw new NotSupportedException("Token for predicate already added");
            }
            this.RegisteredTokens[name] = typeof(T);
        }
    }

    /// <summary>
    /// Inheritors represent a constant number value.
    /// </summary>
    abstract class AbilityValue : AbilityToken
    {
        public AbilityValue(string value, InterpretationData data) : base(value, data)
        {

        }
        public abstract float Value { get; }
    }

    class RightBracket : AbilityToken
    {
        public RightBracket(string value, InterpretationData data) : base(value, data)
        {
        }
    }

    class Number : AbilityValue
    {
        float parsedValue;

        /// <summary>
        /// Wraps an already computed value and carries no InterpretationData.
        /// </summary>
        public Number(float value) : base(value.ToString(), null)
        {
            this.parsedValue = value;
        }

        public Number(string value, InterpretationData data) : base(value, data)
        {
            // float.Parse uses the current culture, matching the decimal separator the factory's
            // number pattern accepts.
            this.parsedValue = float.Parse(value);
        }

        public override float Value
        {
            get
            {
                return this.parsedValue;
            }
        }
    }

    class Addition : OperatorBase
    {
        public Addition(string value, InterpretationData data) : base(value, data)
        {
        }

        public override float Calculate(float left, float right)
        {
            return left + right;
        }
    }

    class Subtraction : OperatorBase
    {
        public Subtraction(string value, InterpretationData data) : base(value, data)
        {
        }

        public override float Calculate(float left, float right)
        {
            return left - right;
        }
    }
}
