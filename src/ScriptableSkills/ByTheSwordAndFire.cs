/*
 * Drives a channelled sword skill. Activate works out the wave and trail damage, fixes the start
 * and end points, attaches a sword effect to the hero's first weapon bone, starts the channel bar
 * for the local player and starts the CheckRupt polling. CheckRupt runs every 0.1 s until the cast
 * ends and force-explodes the bullet if the hero is dead, teleporting, stunned, forced to move or
 * silenced. Each enemy the bullet hits takes wave damage. When the bullet explodes, the sword
 * effect is released and the channel bar stops in both cases. Unless the cast was ruptured or the
 * explosion lands near the hero, a line trigger also lays down a trail that burns enemies and
 * gives the hero's Counterstrike a fire regen boost.
 */
using System.ComponentModel;
using Assets._Common;

namespace ScriptableSkills
{
	using Assets._Effects.Skills.ScriptableSkills;
	using Assets._Controller;
	using Assets._Controllable.BasicEntity;
	using System;
	using UnityEngine;

	public class ByTheSwordAndFire : ScriptableSkill
	{
		/// <summary>
		/// Raw formulas read from scriptable values 0 and 1. They are only evaluated in Activate,
		/// so each cast uses the hero's current AP.
		/// </summary>
		string waveDmgStr;
		string trailDmgStr;

		float waveDmg;
		float trailDmg;

		private enum UsedFX { SWORD = 0, TRAIL = 1, TRAIL_DRAGON = 2 }

		Vector3 beg;
		Vector3 end;
		bool rupted;

		Transform swordEffect;

		float trailSpawnTime;

		float castEndTime;

		/// <summary>
		/// Set in PostInitialize. The damage scale is the customization value plus 1, so a value of
		/// 0.2 multiplies both damages by 1.2.
		/// </summary>
		float customDmgScale;
		float customRange;
		float customWorktime;

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize (commands, skillParent);

			waveDmgStr = GetScriptableVal (0);
			trailDmgStr = GetScriptableVal (1);
		}

		public override void PostInitialize()
		{
			base.PostInitialize ();

			customDmgScale = CustomizationValue (0) + 1f;
			customRange = CustomizationValue (1);
			customWorktime = CustomizationValue (2);

			// These add to the shared skillParent, so each further PostInitialize call adds the
			// bonus again.
			skillParent.Range += customRange;
			skillParent.WorkTime += customWorktime;
		}

		public override bool Activate(Vector3 beg, Vector3 end)
		{
			waveDmg = CalcStr (waveDmgStr);
			waveDmg = ScaleToAP (waveDmg) * customDmgScale;

			trailDmg = CalcStr (trailDmgStr);
			trailDmg = ScaleToAP (trailDmg) * customDmgScale;

			this.beg = beg;
			this.end = end;
			rupted = false;

			// CheckRupt reads this deadline to know when to stop rescheduling itself.
			castEndTime = Time.time + skillParent.Bullet.sendWaitTime;

			CheckRupt ();

			try
			{
                MainRenderer rend = hero.LocalEntity.MainRendererComponent;
                // Takes the MeshRenderer under the first weapon bone and falls back to a
                // SkinnedMeshRenderer. Because the effect is parented there, it follows the hand.
                // Any exception is only logged, and activation still returns true.
                var handBone = rend.weaponBones[0].GetComponentInChildren<MeshRenderer>() ?? (Component)rend.weaponBones[0].GetComponentInChildren<SkinnedMeshRenderer>();
                Transform handL = handBone.transform;

                swordEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.SWORD], 
				                                           handL, 
				                                           handL.position,
				                                           handL.rotation,
				                                           -1);
			}
			catch(Exception e)	{	Debug.LogError(e); }

			if (SkillHeroIsLocal) 
			{
				PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StartChanneling(skillParent.Bullet.sendWaitTime, skillParent.Icon);
			}

			return true;
		}

		/// <summary>
		/// Reschedules itself while more than 0.1 s of the cast remains. With a sendWaitTime of 1
		/// s, the checks run at 0, 0.1 … 0.9 s, about ten in all.
		/// </summary>
		void CheckRupt()
		{
			if (lastBullet != null && !lastBullet.IsExploded)
			{
				if (hero.State == EntityState.Dead || hero.State == EntityState.Teleport
				    || hero.IsStunned || hero.IsForcedToMove || hero.IsSilenced)
				{
					// The flag is set before forcing the explosion, so OnBulletExplode sees the
					// cast as ruptured and only cleans up, with no trail.
					rupted = true;
					lastBullet.ForceExplode();
					return;
				}
			}

			if (castEndTime > Time.time + 0.1f)
			{
				skillParent.RunFunAfterTime(CheckRupt,
				                            0.1f);
			}
		}

        public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit (target);

			if (target.IsTargetable && target.EntityTeam != hero.EntityTeam) 
			{
				target.Controller.HandleHit (waveDmg, hero, skillParent);
			}
		}

		public override void OnBulletExplode (Vector3 pos)
		{
			base.OnBulletExplode (pos);

			// A squared distance under 2 means the explosion is within about 1.41 units of the
			// hero. In that case no trail is made.
			if (rupted || (pos - hero.Trans.position).sqrMagnitude < 2f) 
			{
				EffectManager.ReleaseOrDestroyGameObject(swordEffect);
				swordEffect = null;
				if (SkillHeroIsLocal) PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling();
				return;
			}

			var go = new GameObject("SwordAndFireTrail");
			go.transform.parent = 
				Singleton<EffectManager>.instance.trans;
			var trigger = go.AddComponent<SkillTrigger>();
			// The line runs in the XZ plane from the activation start point, not from the hero's
			// current position, to where the bullet exploded.
			trigger.Initialize(SkillTriggerType.Line, new Vector2[] { new Vector2(beg.x, beg.z), new Vector2(pos.x, pos.z) }, 1f, skillParent.ExplosionRange, skillParent.WorkTime);
			trigger.onEntityTrigger += OnTrailEnter;

			trailSpawnTime = Time.time;

			var midP = (beg + pos) * 0.5f;

			EffectManager.ReleaseOrDestroyGameObject(swordEffect);
			swordEffect = null;

			if (SkillHeroIsLocal) PersistentSingleton<GUIManager>.instance.GameLayout.ChannelingHUDItem.StopChanneling();
		}

		void OnTrailEnter(Entity entity, SkillTrigger trigger)
		{
			// Anything touching the trail in the first 0.1 s after it spawns is ignored.
			if (Time.time - trailSpawnTime < 0.1f)
				return;

			if (entity.IsTargetable && entity.EntityTeam != hero.EntityTeam)
			{
				entity.Controller.HandleHit(trailDmg, hero, skillParent);
			}
			else if (entity.Id == hero.Id)
			{
				// Expects the hero's skill in slot 0 to be a Counterstrike. Any other type makes
				// this cast throw.
				Counterstrike strike = (Counterstrike)hero.GetSkill(0).ScriptableSkill;
				strike.RecieveFireRegenBoost();
			}
		}
	}
}
