using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
    /// <summary>
    /// Its bullet hurts the enemy it hits and opens a breach there: one more stack each hit, for the
    /// breach uptime. The hero's other skills (TheFissure, ThePuzzle) count the breaches the hero
    /// left on their targets and use them up.
    /// </summary>
    public class TheBreach : ScriptableSkill
    {
        private const string BreachName = "Breach";

        private string dmgStr;
        private EntityBoost breach;

        public TheBreach() { }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            // A breach is kept among the target's non-effect boosts, one id per hero.
            breach = new EntityBoost(0, false, BoostType.None, CalcStr(GetScriptableVal(SkillDescriptionStatisticType.BreachUptime)),
                hero, skillParent, BreachName, skillParent.NameHashCode + hero.Id, int.MaxValue);
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);
            if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || target.IsBuilding)
            {
                return;
            }

            target.Controller.HandleHit(ScaleToAP(CalcStr(dmgStr)), hero, skillParent);
            target.Controller.HandleEntityBoost(breach);
        }

        public static int GetBreachesCount(IHeroControllable hero, IEntityControllable target)
        {
            EntityBoost boost = FindBreach(hero, target);
            return boost != null ? boost.stackCount : 0;
        }

        public static void RemoveBreachStacks(IHeroControllable hero, IEntityControllable target)
        {
            EntityBoost boost = FindBreach(hero, target);
            if (boost != null)
            {
                target.Controller.HandleRemoveEntityBoost(boost);
            }
        }

        private static EntityBoost FindBreach(IHeroControllable hero, IEntityControllable target)
        {
            foreach (EntityBoost boost in target.NonEffectBoosts)
            {
                if (boost.Name == BreachName && boost.Owner != null && boost.Owner.Id == hero.Id)
                {
                    return boost;
                }
            }
            return null;
        }
    }
}
