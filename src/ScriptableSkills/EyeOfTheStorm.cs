/*
 * Strikes an area in two stages. Activate at once damages and slows enemies within ExplosionRange
 * of the point and remembers every entity found; one second later SmallRadiusHit damages, stuns
 * and lifts those remembered enemies standing within one unit of the centre. Buildings take 0.33
 * of the damage in both stages. Separately, PostInitialize starts an ability-power boost of 5 per
 * kill or assist that refreshes itself every 5 s while the hero lives.
 */
using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets.game;
using UnityEngine;

namespace ScriptableSkills
{
	public class EyeOfTheStorm : ScriptableSkill
	{
		/// <summary>
		/// These equal the 1 s delay and 1-unit radius that Activate and SmallRadiusHit write as
		/// literals; SqStunRadius is that radius squared.
		/// </summary>
		public const float HitDelayTime = 1f;
		public const float StunRadius = 1f;
		public const float SqStunRadius = 1f;
		private string dmgStr;
		private string slowFactorStr;
		private string secondDmgStr;
		/// <summary>
		/// Filled by Activate; the second stage checks only these entities, so units arriving after
		/// the cast are ignored, and a new Activate replaces the list.
		/// </summary>
		private List<Entity> targets;
		private EntityBoost slowBoost;
		private EntityBoost stun;
		private EntityBoost powerBoost;
		private Vector3 targetPos;
		private float customDmgScale;
		private float customStun;
		private float customSlow;

		public EyeOfTheStorm()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			this.dmgStr = base.GetScriptableVal(0);
			this.slowFactorStr = base.GetScriptableVal(1);
			this.secondDmgStr = base.GetScriptableVal(2);
			// Shared instances; PostInitialize adds the stun and slow customizations to their
			// activeTime.
			this.slowBoost = new EntityBoost(0f, false, BoostType.MSpeed, 3f, this.hero, skillParent, string.Empty, -1);
			this.stun = new EntityBoost(1f, false, BoostType.Stunned, 1.5f, this.hero, skillParent, string.Empty, -1);
		}

		public override bool Activate(Vector3 pos)
		{
			this.targetPos = pos;
			Vector2 pos2 = new Vector2(pos.x, pos.z);
			this.targets = QTree.QuadTreeFinder.FindCircle(pos2, this.skillParent.ExplosionRange);
			float dmg = this.CalcStr(this.dmgStr);
			// AP scaling is applied first, then the customization multiplier.
			dmg = ScaleToAP(dmg) * customDmgScale;
			float slowFactor = this.CalcStr(this.slowFactorStr);
			foreach (Entity entity in this.targets)
			{
				if (entity.EntityTeam != this.hero.EntityTeam && entity.IsTargetable)
				{
					// Buildings take 0.33 of the damage, so 300 becomes 99.
					entity.Controller.HandleHit((entity.IsBuilding ? 0.33f : 1f) * dmg, this.hero, this.skillParent);
					if (entity.IsMover)
					{
						// The one slowBoost is rewritten for each mover just before it is applied:
						// slowFactor 0.3 and base speed 5 give -1.5.
						this.slowBoost.val = -slowFactor * ((Mover)entity).MoveSpeedBaseValue;
						entity.Controller.HandleEntityBoost(this.slowBoost);
					}
				}
			}
			this.skillParent.RunFunAfterTime(this.SmallRadiusHit, 1f);
			return true;
		}

		private void SmallRadiusHit()
		{
			float dmg = this.CalcStr(this.secondDmgStr);
			dmg = ScaleToAP(dmg) * customDmgScale;
			// Both heights are zeroed so only ground distance counts; squared distance up to 1
			// means radius 1, so an offset of (0.6, 0.8) is exactly 1 and still hit.
			this.targetPos.y = 0f;
			foreach (Entity entity in this.targets)
			{
				if (entity.EntityTeam != this.hero.EntityTeam && entity.IsTargetable)
				{
					Vector3 unitPos = entity.Position;
					unitPos.y = 0f;
					if ((unitPos - this.targetPos).sqrMagnitude <= 1f)
					{
						entity.Controller.HandleHit((entity.IsBuilding ? 0.33f : 1f) * dmg, this.hero, this.skillParent);
						if (entity.IsMover)
						{
							entity.Controller.HandleEntityBoost(this.stun);
							entity.Controller.FlyOverGround(2f, 0.75f);
						}
					}
				}
			}
			AudioEvent audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.EyeOTSExplosion);
			Singleton<AudioManager>.instance.PlaySpecialEvent(this.hero, audioEvent, this.targetPos, float.PositiveInfinity);
		}

		public override void PostInitialize()
		{
			base.PostInitialize();
			// Created here, not in Initialize, so OnEnableSkill checks for null before refreshing.
			this.powerBoost = new EntityBoost(0f, true, BoostType.AbilityPower, 100000f, this.hero, skillParent, string.Empty, -1);
			this.RefreshPowerBoost();
			this.customDmgScale = this.CustomizationValue(0) + 1f;
			this.customStun = this.CustomizationValue(1);
			this.customSlow = this.CustomizationValue(2);
			// The customizations extend the durations of the shared stun and slow boosts.
			this.stun.activeTime += this.customStun;
			this.slowBoost.activeTime += this.customSlow;
		}

		public override void OnEnableSkill(Skill skill)
		{
			base.OnEnableSkill(skill);
			if (this.powerBoost != null)
			{
				this.RefreshPowerBoost();
			}
		}

		private void RefreshPowerBoost()
		{
			// 3 kills and 4 assists give 5 * 7 = 35 ability power.
			this.powerBoost.val = 5 * (this.hero.Score.Kills + this.hero.Score.Assists);
			this.hero.Controller.HandleEntityBoost(this.powerBoost);
			// The refresh chain stops once the hero is dead; OnEnableSkill starts it again.
			if (this.hero.State != EntityState.Dead)
			{
				this.skillParent.RunFunAfterTime(this.RefreshPowerBoost, 5f);
			}
		}
	}
}
