/*
 * Performs a dash strike. Activate(begin, end) clamps the aim to Range. Activate(pos) picks the
 * closest enemy within ExplosionRange of the aim, stores damage and slides the hero to 2 units
 * short of that enemy, or to the point itself if there is none. AfterJump, run after dashTime,
 * hits the closest enemy near the landing point with damage, bleed and a short root. In stance 1
 * it passes the hit result to the hero's support handling, and it grants armor and resist when
 * customized. CheckPassiveForTarget, also called by IntimidatingRoar, gives the hero a life boost
 * when the victim is already bleeding.
 */
using System;
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ScriptableSkills
{
	public class RecklessCharge : ScriptableSkill
	{
		enum UsedFx
		{
			Hit
		}
		/// <summary>
		/// Used both as the slide duration and as the AfterJump delay, so the hit lands as the
		/// slide ends.
		/// </summary>
		public float dashTime = 0.3f;

		public float customDmg;
		public float customRange;
		public float customArmor;

		/// <summary>
		/// Computed in Activate and read in AfterJump.
		/// </summary>
		public float dmg;

		public string dmgStr;

		public EntityBoost armor;
		public EntityBoost resist;
		public EntityBoost bleed;
		public EntityBoost maxhp;
		public EntityBoost root;

		/// <summary>
		/// Landing point saved for AfterJump's enemy search.
		/// </summary>
		public Vector3 targetPos;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr = GetScriptableVal(SkillDescriptionStatisticType.Damage);

			armor = new EntityBoost
			(
				0f, true, BoostType.Armor, 5f, hero, skillParent, "RecklessArmor", skillParent.NameHashCode + 10, 3
			);
			resist = new EntityBoost
			(
				0f, true, BoostType.MagicResist, 5f, hero, skillParent, "RecklessResist", skillParent.NameHashCode + 11, 3
			);

			bleed = new EntityBoost(1f, true, BoostType.Bleeding, 5f, hero, skillParent);
			root = new EntityBoost(1f, true, BoostType.Snare, 0.5f, hero, skillParent);

			maxhp = new EntityBoost
			(
				5f, true, BoostType.Life, 99999f, hero, skillParent, "Bloodlust", skillParent.NameHashCode + 13, 100
			);
		}

		public override void PostInitialize()
		{
			// Same slot pairing as IntimidatingRoar: slot MyId-4 must be initialized first.
			if (skillParent.MyId < 4) {
				customDmg = CustomizationValue(0) + 1f;
				customRange = CustomizationValue(1);
				customArmor = CustomizationValue(2);
			}
			else {
				var skill = hero.GetSkill(skillParent.MyId - 4).ScriptableSkill;
				customDmg = ((RecklessCharge) skill).customDmg;
				customRange = ((RecklessCharge) skill).customRange;
				customArmor = ((RecklessCharge) skill).customArmor;
			}
			skillParent.Range += customRange;
			// One customization value feeds both armor and resist. Zero makes AfterJump skip both.
			armor.val = customArmor;
			resist.val = customArmor;
		}

		public override bool Activate(Vector3 begin, Vector3 end)
		{
			Vector3 dir = (end - begin);

			// The length test uses only XZ. For example, with Range 10 and an aim 15 away, end
			// moves to 10 units along the same direction.
			if (dir.SqrMagnitudeXZ() > skillParent.Range*skillParent.Range) {
				end = begin + (dir.normalized * skillParent.Range);
			}

			return Activate(end);
		}

		public override bool Activate(Vector3 pos)
		{

			// Base damage plus an AP-scaled bonus, fixed at activation.
			dmg = hero.Damage + ScaleToAP(CalcStr(dmgStr)*customDmg);

			var target = FindClosestEnemyInCircle(pos.ToVec2XZ(), skillParent.ExplosionRange);
			// For example, an enemy at (10,0,0) and the hero at the origin give a target point of
			// (8,0,0).
			targetPos = target != null ? target.Position + ((hero.Position - target.Position).normalized)*2f : pos;

			hero.Trans.LookAt(targetPos, Vector3.up);
			hero.Controller.SlideToPosition(targetPos, dashTime);

			skillParent.RunFunAfterTime(AfterJump, dashTime);

			// In stance 0, an effect follows the right hand for the dash plus 0.1 s.
			if (hero.Stance == 0) {
				var fxPos = hero.LocalEntity.MainRendererComponent.rightHandOffsetTransform;
				var fx = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Hit],
					fxPos,
					fxPos.position, Quaternion.identity, -1
				);
				fx.GetOrAddComponent<Autodestroy>().liveTime = dashTime + 0.1f;
			}

			if (skillParent.MyId < 4) {
				hero.GetSkill(skillParent.MyId + 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;
			}
			else {
				hero.GetSkill(skillParent.MyId - 4).ActivationTime = Singleton<NetworkManager>.instance.ServerTimeInSeconds;    
			}

			return true;
		}

		private void AfterJump()
		{
			// The enemy is searched for again at landing, so it may differ from the one aimed at.
			var target = FindClosestEnemyInCircle(targetPos.ToVec2XZ(), skillParent.ExplosionRange);
			if (target != null) {
				// Checked before this hit's bleed is applied, so only existing bleeding triggers
				// the passive.
				CheckPassiveForTarget(target);
				// The result is computed from the same dmg before HandleHit applies it. A positive
				// result also feeds HandleSupport in stance 1.
				float hitResult = target.CalculateHit(dmg, hero, skillParent);
				target.Controller.HandleHit(dmg, hero, skillParent);
				target.Controller.HandleEntityBoost(bleed);
				target.Controller.HandleEntityBoost(root);
				if (hero.Stance == 1 && hitResult > 0f) {
					hero.Controller.HandleSupport(hitResult, hero, skillParent);
				}

				if (hero.Stance == 1) {
					EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Hit], 
						EffectManager.Transform, target.Position, Quaternion.identity, -1
					);
				}
			}
			if (armor.val != 0f) {
				hero.Controller.HandleEntityBoost(armor);
				hero.Controller.HandleEntityBoost(resist);
			}
		}

		public void CheckPassiveForTarget(IEntityControllable victim)
		{
			// Triggers only for movers that are already bleeding, applying the Bloodlust life
			// boost to the hero.
			if (victim.IsMover && ((IMoverControllable) victim).IsBleeding) {
				hero.Controller.HandleEntityBoost(maxhp);
			}
		}
	}

}
