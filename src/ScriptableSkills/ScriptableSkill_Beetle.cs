/*
 * Holds two skills for a stone-themed hero. StoneSpire computes damage and stun length in
 * Activate. It then pushes and briefly stuns each mover its bullet passes, and on explosion it
 * damages, lifts and stuns enemies in a circle, with half damage to buildings. Contradiction stuns
 * the hero and gives it resist and armor boosts for WorkTime while it is morphed and untargetable.
 * In that time it repeatedly pulls and damages nearby enemy movers around the spot where it was
 * cast. When WorkTime ends, Recreate heals the hero and makes it targetable again.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using QTree;
using UnityEngine;

namespace ScriptableSkills
{
	public class StoneSpire : ScriptableSkill
	{
		private string dmgStr;

		private string stunTimeStr;

		private EntityBoost stun;

		private EntityBoost shortStun;

		private Vector3 beg;

		private Vector3 end;

		private float dmg;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr = GetScriptableVal(0);
			stunTimeStr = GetScriptableVal(1);
			// Created with zero duration; Activate sets activeTime on every cast before the boost
			// is used.
			stun = new EntityBoost(1, false, BoostType.Stunned, 0, hero, skillParent);
			// Fixed half-second stun for movers that the spire passes through on its way.
			shortStun = new EntityBoost(1, false, BoostType.Stunned, 0.5f, hero, skillParent);
		}

		private float customDmgScale;

		private float customRange;

		private float customStun;

		public override void PostInitialize()
		{
			base.PostInitialize();
			var i0 = CustomizationValue(0); //damage
			var i1 = CustomizationValue(1); //Range
			var i2 = CustomizationValue(2); //Stun

			customDmgScale = i0 + 1;

			customRange = i1;
			customStun = i2;

			// The range bonus is added to the parent skill once, at post-initialization.
			skillParent.Range += customRange;
		}

		public override bool Activate(Vector3 beg, Vector3 end)
		{
			this.beg = beg;
			this.end = end;
			// For example, a parsed value of 1.5 plus a customization of 0.5 gives a 2-second stun
			// on explosion.
			stun.activeTime = CalcStr(stunTimeStr) + customStun;
			dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
			return true;
		}

		public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit(target);
			if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam)
			{
				return;
			}
			if (target.IsMover)
			{
				// The push is computed from the line's end point and applied as a fast 0.1-second
				// slide, followed by the short stun and full damage.
				var pushV = CalculatePushV(end, target);
				target.Controller.SlideToPosition(target.Position + pushV, 0.1f);
				target.Controller.HandleEntityBoost(shortStun);
				target.Controller.HandleHit(dmg, hero, skillParent);
			}
			else
			{
				// Targets that are not movers are not pushed and take half damage.
				target.Controller.HandleHit(0.5f*dmg, hero, skillParent);
			}
		}

		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			// The explosion uses SecondaryRange, not Range or ExplosionRange.
			var enList = QuadTreeFinder.FindCircle(new Vector2(pos.x, pos.z), skillParent.SecondaryRange);
			foreach (Entity e in enList)
			{
				if (e.IsTargetable && e.EntityTeam != hero.EntityTeam)
				{
					var d = dmg;
					if (e.IsBuilding)
					{
						// Buildings take half damage, so 200 becomes 100; only movers are lifted
						// and stunned.
						d *= 0.5f;
					}
					else if (e.IsMover)
					{
						e.Controller.FlyOverGround(2, 0.5f);
						e.Controller.HandleEntityBoost(stun);
					}
					e.Controller.HandleHit(d, hero, skillParent);
				}
			}
		}
	}

	public class Contradiction : ScriptableSkill
	{
		private string explosionDmgStr;

		private string morphName;

		private float explosionDmg;

		private EntityBoost golemStun;

		private EntityBoost invictibleRBoost;

		private EntityBoost invictibleABoost;

		private float pullStartTime;

		private Vector3 epicenter;

		private float customDmgScale;

		private float customWorktime;

		private float customHeal;

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			explosionDmgStr = GetScriptableVal(0);
			morphName = GetScriptableVal(1);
		}

		public override void PostInitialize()
		{
			base.PostInitialize();
			var i0 = CustomizationValue(0); //damage
			var i1 = CustomizationValue(1); //worktime
			var i2 = CustomizationValue(2); //Heal
			customDmgScale = i0 + 1;

			customWorktime = i1;
			customHeal = i2;

			skillParent.WorkTime += customWorktime;

			// The boosts are built after the worktime bonus is added, so their duration already
			// includes it.
			golemStun = new EntityBoost(1, true, BoostType.Stunned, skillParent.WorkTime, hero, skillParent);
			invictibleRBoost = new EntityBoost(1f, true, BoostType.MagicResist, skillParent.WorkTime, hero, skillParent);
			invictibleABoost = new EntityBoost(1f, true, BoostType.Armor, skillParent.WorkTime, hero, skillParent);

		}

		public override bool Activate()
		{
			epicenter = hero.Position;
			explosionDmg = CalcStr(explosionDmgStr);
			explosionDmg = ScaleToAP(explosionDmg) * customDmgScale;
			// Because the hero stuns itself, it cannot act for the whole form.
			hero.Controller.HandleEntityBoost(golemStun);
			hero.Controller.HandleEntityBoost(invictibleRBoost);
			hero.Controller.HandleEntityBoost(invictibleABoost);
			// Recreate runs once, when WorkTime ends, and restores targetability even if the pull
			// loop stopped early.
			skillParent.RunFunAfterTime(Recreate, skillParent.WorkTime);
			var morph = hero.Morph(EffectManager.GetMorphPrefab(morphName), skillParent.WorkTime);
			// Pulling starts immediately, and UpdatePull measures elapsed time from this moment.
			pullStartTime = Time.time;
			UpdatePull();
			hero.IsTargetable = false;

			var ae = skillParent.GetAudioEvent(SkillAudioEventCode.GolemContradiction);
			Singleton<AudioManager>.instance.PlaySpecialEvent(hero, ae, hero.Trans, skillParent.WorkTime);
			FindAndSetCustomizationForVFX(morph.MorphObject);

			return true;
		}

		void Recreate()
		{
			// The heal is a share of MaxLife: 0.4 plus the customization, scaled by AP, so 0.1
			// extra on 1000 MaxLife gives 500 before scaling.
			hero.Controller.HandleSupport(ScaleToAP((0.4f + customHeal) * hero.MaxLife), hero, skillParent);
			hero.IsTargetable = true;
		}

		void UpdatePull()
		{
			// This stops the loop once WorkTime has passed. With WorkTime 3, calls at about 0, 1,
			// 2 and just under 3 seconds still pass the check.
			if (pullStartTime + skillParent.WorkTime < Time.time)
			{
				return;
			}

			// If the hero dies, the loop ends early and the morph and targetability are undone at
			// once.
			if (hero.State == EntityState.Dead)
			{
				hero.UnMorph();
				hero.IsTargetable = true;
				return;
			}

			var r = skillParent.ExplosionRange;
			// Searches a square of side 2r centered on the cast spot, not a circle, so enemies in
			// the corners are caught too.
			var enList = QuadTreeFinder.FindRect(epicenter.x - r, epicenter.z - r, r * 2, r * 2);
			foreach (Entity e in enList)
			{
				if (e.IsMover && e.IsTargetable && e.EntityTeam != hero.EntityTeam)
				{
					// Enemy movers are bound toward the epicenter and damaged again on every tick.
					e.Controller.BindToPos(epicenter, 40, 0.05f, 1f);
					e.Controller.HandleHit(explosionDmg, hero, skillParent);
				}
			}
			// Reschedules itself just under once a second until the time check above ends the
			// loop.
			skillParent.RunFunAfterTime(UpdatePull, 0.999f);
		}
	}
}
