/*
 * When activated, this skill grants the hero life and mana regeneration sized so that, over the
 * skill's work time, they add up to 70% of maximum life and 60% of maximum mana. It also grants a
 * flat cooldown reduction and shows a healing effect while the hero is visible. The boosts are
 * built in Initialize, and only their values are set on each activation.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
    public class SwallowTier3 : ScriptableSkill
    {
        enum UsedFx
        {
            HEAL,
        }

        EntityBoost _lifeBoost;
        EntityBoost _resourceBoost;
        EntityBoost _cooldownBoost;

        public SwallowTier3()
            : base()
        {
        }

        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
            _lifeBoost = new EntityBoost(0, true, BoostType.LifeRegen, skillParent.WorkTime, hero, skillParent, "Swallow Tier3", skillParent.NameHashCode + 111);
            _resourceBoost = new EntityBoost(0, true, BoostType.ManaRegen, skillParent.WorkTime, hero, skillParent, "Swallow Tier3", skillParent.NameHashCode + 103);
            _cooldownBoost = new EntityBoost(0.1f, true, BoostType.CooldownReduction, skillParent.WorkTime, hero, skillParent, "Swallow Tier3", skillParent.NameHashCode + 105);

        }

        public override bool Activate()
        {
            // The rate per unit of time is the total divided by WorkTime: 1000 max life over a
            // WorkTime of 10 gives 70, which sums to 700 over 10.
            _lifeBoost.val = hero.MaxLife * 0.7f / skillParent.WorkTime; // must give 70%
            _resourceBoost.val = hero.MaxMana * 0.6f / skillParent.WorkTime;
            hero.Controller.HandleEntityBoost(_lifeBoost);
            hero.Controller.HandleEntityBoost(_resourceBoost);
            hero.Controller.HandleEntityBoost(_cooldownBoost);

            // The effect needs at least one FX entry and a visible hero.
            if (hero.IsVisible && skillParent.FXEffects.Length > 0)
            {
                Transform fxT_T = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.HEAL], EffectManager.instance.trans, hero.Position, hero.Rotation);
                // This reuses a component the effect already has, or adds one.
                PositionFollow pf = fxT_T.GetComponent<PositionFollow>() ?? fxT_T.gameObject.AddComponent<PositionFollow>();
                pf.target = hero.Trans;

                Autodestroy ads = fxT_T.GetComponent<Autodestroy>() ?? fxT_T.gameObject.AddComponent<Autodestroy>();
                // The effect lives exactly as long as the boosts.
                ads.liveTime = skillParent.WorkTime;

                VisibilityFollow vf = fxT_T.GetComponent<VisibilityFollow>() ?? fxT_T.gameObject.AddComponent<VisibilityFollow>();
                vf.target = hero.MainRenderer;
            }
            return true;

        }
    }
}
