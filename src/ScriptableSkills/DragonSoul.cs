/*
 * Places a ring of fire walls around the spot where the skill was cast. Activate works out the
 * bullet and wall damage, resets the per-target hit log, records the hero's position, plays the
 * hiding effect and schedules SpawnFire for 1 s later. SpawnFire lays eight line triggers outward
 * from that position, 45° apart, out to ExplosionRange. Each trigger carries a fire wall effect
 * that auto-destroys after WorkTime. Wall contact damages non-building enemies at most once per
 * second per entity across all eight walls, and the hero touching a wall boosts its Counterstrike
 * fire regen. The bullet's own hits deal the main damage.
 */
using System.Collections;
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Common;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
	public class DragonSoul : ScriptableSkill
	{
		string dmgStr;
		string wallDmgStr;
		string fireRegenFactorStr;

		private enum UsedFX { HiddingEffect = 0, UnhideEffect = 1, FireWall = 2 }

		EntityBoost incineration;
		EntityBoost fireRegenBoost;

		float wallDmg;
		float dmg;
		float fireRegenFactor;

		Vector3 startPos;

		float customDmgScale;
		float customCooldown;
		float customWorktime;

		/// <summary>
		/// Maps an entity Id to the Time.time of its last wall contact. A new table is made on each
		/// Activate.
		/// </summary>
		Hashtable lastVictimHit;

		public override void Initialize (string[] commands, Skill skillParent)
		{
			base.Initialize (commands, skillParent);

			dmgStr = GetScriptableVal (0);
			wallDmgStr = GetScriptableVal (1);

			incineration = new EntityBoost(1f, false, BoostType.Incineration, 3f, hero, skillParent);
		}

		public override void PostInitialize()
		{
			base.PostInitialize ();

			customDmgScale = CustomizationValue (0) + 1f;
			customCooldown = CustomizationValue (1);
			customWorktime = CustomizationValue (2);

			// Shortens the cooldown by the customization value.
			skillParent.ChangeCoolDown (-customCooldown);
			skillParent.WorkTime += customWorktime;
		}

		public override bool Activate()
		{
			dmg = ScaleToAP(CalcStr(dmgStr));
			wallDmg = ScaleToAP(CalcStr (wallDmgStr));

			dmg *= customDmgScale;
			wallDmg *= customDmgScale;

			lastVictimHit = new Hashtable ();

			// startPos is taken at activation, so the walls are centred where the hero stood then,
			// not where it stands when SpawnFire runs 1 s later.
			skillParent.RunFunAfterTime (SpawnFire, 1);
			startPos = hero.Position;

			RunHidingEffect();

			return true;
		}

        public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit (target);

			if (target.EntityTeam != hero.EntityTeam && target.IsTargetable) 
			{
				target.Controller.HandleHit(dmg, 
				                            hero,
				                            skillParent);
			}
		}

		void SpawnFire()
		{
			// Eight spokes 45° apart cover the full circle.
			float oDegr = 45f;
			float degr = 0;

			for(int i = 0; i < 8; i++)
			{
				// Angles are converted to radians with 3.14/180. Sine drives x and cosine drives
				// z, so 0° points along +z. With ExplosionRange 5, 90° gives about (+5, +0.004).
				float plusX = startPos.x + Mathf.Sin (degr * (3.14f / 180f)) * skillParent.ExplosionRange;
				float plusZ = startPos.z + Mathf.Cos (degr * (3.14f / 180f)) * skillParent.ExplosionRange;

				degr += oDegr;

				Vector3 endPos = new Vector3(plusX, startPos.y, plusZ);
				Vector3 gPos;
				Vector3 axis;
				{
					Vector3 bPos = startPos;
					// gPos is the midpoint of the spoke, and axis is the spoke turned 90° in the
					// XZ plane. LookAt therefore points the wall's forward across the spoke.
					gPos = (bPos + endPos) * 0.5f;
					axis = endPos - bPos;
					axis = new Vector3(axis.z, 0f, -axis.x);
				}
	
				var go = new GameObject("FireWallTrigger");
				go.transform.parent = 
					Singleton<EffectManager>.instance.trans;
				var trigger = go.AddComponent<SkillTrigger>();
				trigger.Initialize(SkillTriggerType.Line, new Vector2[] { new Vector2(startPos.x, startPos.z), new Vector2(endPos.x, endPos.z) }, 1f, 1f, skillParent.WorkTime);
				trigger.onEntityTrigger += OnWallTrigger;
			
				go.transform.position = gPos;
				go.transform.LookAt (gPos + axis, Vector3.up);

				Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.FireWall],
				                                           go.transform,
				                                           go.transform.position,
				                                           go.transform.rotation,
				                                           -1);

				FindAndSetCustomizationForVFX(t);

				// Adds an Autodestroy if the effect lacks one, so the visual is removed after
				// WorkTime.
				Autodestroy d = t.gameObject.GetComponent<Autodestroy>();

				if (d == null)
				{
					d = t.gameObject.AddComponent<Autodestroy>();
				}

				d.liveTime = skillParent.WorkTime;
			}
		}

		void OnWallTrigger(Entity target, SkillTrigger arg2)
		{
			if (target == null)
				return;

			float k = 0f;
			if (lastVictimHit.ContainsKey (target.Id)) 
			{
				k = (float)lastVictimHit[target.Id];

				// Contacts within 1 s of the previous one are ignored. A hit at 10.0 s blocks a
				// contact at 10.6 s but allows one at 11.1 s.
				if (k + 1f > Time.time)
					return;
			}

			// The timestamp is stored before any team check, so the throttle also applies to the
			// hero and its allies.
			lastVictimHit [target.Id] = Time.time;

			if (target.IsTargetable && target.EntityTeam != hero.EntityTeam && !target.IsBuilding)
			{
				target.Controller.HandleHit(wallDmg, hero, skillParent);
			}
			else if (target.Id == hero.Id)
			{
				// Expects the hero's skill in slot 0 to be a Counterstrike. Any other type makes
				// this cast throw.
				ScriptableSkill cs = hero.GetSkill (0).ScriptableSkill;
				Counterstrike strike = (Counterstrike)cs;
				strike.RecieveFireRegenBoost();
			}
		}

		void RunHidingEffect()
		{
			// The effect is parented to EffectManager's transform, not to the hero, so it stays at
			// the cast spot.
			Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.HiddingEffect],
			                  Singleton<EffectManager>.instance.trans,
			                  hero.Position,
			                  Quaternion.identity,
			                  -1);
		}

		void RunUnhideEffect()
		{
			Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.UnhideEffect],
			                                           Singleton<EffectManager>.instance.trans,
			                                           hero.Position,
			                                           Quaternion.identity,
			                                           -1);
		}
	}
}
