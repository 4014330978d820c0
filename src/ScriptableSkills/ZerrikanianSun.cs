/*
 * Fires a bomb whose bullet puts a life-regeneration penalty and a snare on a moving enemy it
 * hits. BombActivate computes level-scaled damage and stores its negative as the value of the
 * three-second LifeRegen boost. No direct hit is applied. A visual effect stays on the target for
 * as long as the snare lasts.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
    public class ZerrikanianSun : BombTemplate
    {
		string dmgStr;
		string dmgAddPerHeroLevelStr;

		float dmg;
		float dmgAddPerHeroLevel;

        EntityBoost degen;
        EntityBoost snare;

		public ZerrikanianSun()
		{
		}
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            dmgAddPerHeroLevelStr = GetScriptableVal(SkillDescriptionStatisticType.AdditionalDamagePerLevel);

            degen = new EntityBoost(0, false, BoostType.LifeRegen, 3f, (IAttackerControllable)hero, skillParent);
            snare = new EntityBoost(1, false, BoostType.Snare, 1.5f, (IAttackerControllable)hero, skillParent);

        }

        public override void BombActivate()
        {
            base.BombActivate();

            dmg = CalcStr(dmgStr);
            dmgAddPerHeroLevel = CalcStr(dmgAddPerHeroLevelStr);
            // Example: a base of 50 and 5 per level at level 6 gives 80, so degen.val becomes -80.
            dmg += dmgAddPerHeroLevel * hero.Lvl;

            degen.val = -dmg;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.IsTargetable && (target.EntityTeam != hero.EntityTeam) && target.IsMover)
            {
                IMoverControllable m = (IMoverControllable)target;

                m.Controller.HandleEntityBoost(degen);
                target.Controller.HandleEntityBoost(snare);

                Transform fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.Transform, target.Position, Quaternion.identity);

                // Ties the effect's lifetime to snare.activeTime, so the effect goes away with the
                // snare.
                fx.gameObject.GetOrAddComponent<Autodestroy>().liveTime = snare.activeTime;
            }
        }
    }
}
