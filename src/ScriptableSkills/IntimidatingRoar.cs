/*
 * Fires an instant roar around the hero. Each targetable enemy mover in ExplosionRange takes
 * AP-scaled damage, an attack debuff, a 20% attack-speed cut from its base and an optional move
 * slow, and is checked for RecklessCharge's passive. In stance 1 the hero gains attack for each
 * enemy hit. Skills in slots below 4 read their own customization, while slot n+4 copies from slot
 * n, and each activation stamps the paired slot's ActivationTime.
 */
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

namespace ScriptableSkills
{
	public class IntimidatingRoar : ScriptableSkill
	{
		enum UsedFx
		{
			Roar
		}

		private string dmgStr;
		private string dmgDecraseStr;
		private string dmgBoostStr;

		private float customDmg;
		private float customRadius;
		private float customSpeedChange;
		/// <summary>
		/// Fraction of the target's base attack speed that is removed.
		/// </summary>
		private float aSpeedDecrase = 0.2f;

		private EntityBoost dmgDecrase;
		private EntityBoost speedChange;
		private EntityBoost aSpeedChange;
		private EntityBoost attackBoost;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);
			dmgDecraseStr = GetScriptableVal(SkillDescriptionStatisticType.DamageEnemyDebuff);
			dmgBoostStr = GetScriptableVal(SkillDescriptionStatisticType.DamageBuffPerEnemy);

			// The boost values are zero here because Activate sets each one before applying it.
			dmgDecrase = new EntityBoost(0f, false, BoostType.Attack, 5f, hero, skillParent);
			speedChange = new EntityBoost(0f, false, BoostType.MSpeed, 5f, hero, skillParent);
			aSpeedChange = new EntityBoost(0f, false, BoostType.ASpeed, 5f, hero, skillParent);
			attackBoost = new EntityBoost(0f, true, BoostType.Attack, 5f, hero, skillParent);
		}

		public override void PostInitialize()
		{
			// A slot of 4 or more copies from slot MyId-4, so that skill's PostInitialize must run
			// first.
			if (skillParent.MyId < 4) {
				customDmg = CustomizationValue(0) + 1f;
				customRadius = CustomizationValue(1);
				customSpeedChange = CustomizationValue(2);
			}
			else {
				var skill = hero.GetSkill(skillParent.MyId - 4).ScriptableSkill;
				customDmg = ((IntimidatingRoar) skill).customDmg;
				customRadius = ((IntimidatingRoar) skill).customRadius;
				customSpeedChange = ((IntimidatingRoar) skill).customSpeedChange;
			}
			// The radius bonus is added to the parent each time PostInitialize runs.
			skillParent.ExplosionRange += customRadius;
		}

		public override bool Activate()
		{
			// customDmg is applied before AP scaling here.
			var dmg = ScaleToAP(CalcStr(dmgStr)*customDmg);
			dmgDecrase.val = -CalcStr(dmgDecraseStr);

			var ents = QTree.QuadTreeFinder.FindCircle(hero.QuadTreePosition, skillParent.ExplosionRange);

			// Counts affected enemies for the stance-1 attack bonus.
			int t = 0;
			foreach (var item in ents) {
				if (!item.IsTargetable || !item.IsMover || item.EntityTeam == hero.EntityTeam) {
					continue;
				}

				var targetMover = ((Mover) item);

				targetMover.Controller.HandleHit(dmg, hero, skillParent);
				targetMover.Controller.HandleEntityBoost(dmgDecrase);

				// For example, a base attack speed of 1.2 gives a boost value of -0.24.
				aSpeedChange.val = -targetMover.AttackSpeedBase*aSpeedDecrase;
				targetMover.Controller.HandleEntityBoost(aSpeedChange);

				if (customSpeedChange != 0f) {
					// For example, a customization value of 0.1 with a base move speed of 5 gives
					// -0.5.
					speedChange.val = -customSpeedChange*targetMover.MoveSpeedBaseValue;
					targetMover.Controller.HandleEntityBoost(speedChange);
				}
				// The cast below requires slot 0's scriptable skill to be a RecklessCharge.
				t++;
				((RecklessCharge) hero.GetSkill(0).ScriptableSkill).CheckPassiveForTarget(targetMover);
			}

			// For example, 3 enemies hit with a per-enemy value of 10 give +30 attack.
			if (t > 0 && hero.Stance == 1) {
				var addDmg = CalcStr(dmgBoostStr)*t;
				attackBoost.val = addDmg;
				hero.Controller.HandleEntityBoost(attackBoost);
			}

			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Roar],
				EffectManager.Transform, hero.Position, Quaternion.identity, -1
			);

			// Gives the paired slot (n and n+4) the same activation time.
			if (skillParent.MyId < 4) {
				hero.GetSkill(skillParent.MyId + 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
			}
			else {
				hero.GetSkill(skillParent.MyId - 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
			}

			return true;
		}
	}
}
