/*
 * Fires a bomb whose bullet damages and briefly stuns the enemy it hits. BombActivate computes the
 * damage at launch and OnBulletHit reuses it, while Initialize builds the stun boost once.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
    public class Grapeshot : BombTemplate
    {
		string dmgStr;
		string dmgAddPerHeroLevelStr;

		float dmg;
		float dmgAddPerHeroLevel;

		EntityBoost boost;

		public Grapeshot()
		{
		}
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);

            dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
            dmgAddPerHeroLevelStr = GetScriptableVal(SkillDescriptionStatisticType.AdditionalDamagePerLevel);

            // Built once and reused for every hit, with a fixed stun of 0.5 seconds.
            boost = new EntityBoost(1, false, BoostType.Stunned, 0.5f,(IAttackerControllable) hero, skillParent);

        }

        public override void BombActivate()
        {
            base.BombActivate();

            dmg = CalcStr(dmgStr);
            dmgAddPerHeroLevel = CalcStr(dmgAddPerHeroLevelStr);
            // Base damage plus a per-level bonus: a base of 80 and 5 per level at level 4 gives
            // 100.
            dmg += dmgAddPerHeroLevel * hero.Lvl;
        }

        public override void OnBulletHit(IEntityControllable target)
        {
            base.OnBulletHit(target);

            if (target.IsTargetable && (target.EntityTeam != hero.EntityTeam))
            {
                target.Controller.HandleHit(dmg, hero, skillParent);
                target.Controller.HandleEntityBoost(boost);
            }
        }
        
	}
}
