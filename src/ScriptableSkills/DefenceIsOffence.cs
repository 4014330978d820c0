/*
 * Places a shield spawn on the hero or on an allied unit near a point, then shortly before the
 * shield expires launches it at one nearby enemy. Protect creates the spawn and sizes its health
 * from the skill formula plus the soldier count reported by the hero's first skill. OnShieldCreate
 * redirects the protected unit's damage to the shield and schedules DmgAfterShield, which hits and
 * stuns the first enemy in range and starts a visual slide. lastShield and lastProtectTarget carry
 * state between these steps, so each callback reads whatever the latest Protect stored.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Common;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class DefenceIsOffence : ScriptableSkill
	{
		private string dmgStr;
		private string shieldStr;
		private float customDmg;
		private float customShield;
		private float customShieldFromArmy;
		/// <summary>
		/// Set both from CreateSpawn's return value and again by the OnShieldCreate callback.
		/// </summary>
		private ISpawnControllable lastShield;
		private Entity lastProtectTarget;
		private EntityBoost stun;

		public DefenceIsOffence()
		{
		}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			this.dmgStr = base.GetScriptableVal(SkillDescriptionStatisticType.Damage);
			this.shieldStr = base.GetScriptableVal(SkillDescriptionStatisticType.ShieldHealth);
			// One stun instance, applied unchanged to every enemy that DmgAfterShield hits.
			this.stun = new EntityBoost(1f, false, BoostType.Stunned, 1, this.hero, skillParent, string.Empty, -1);
		}

		public override void PostInitialize()
		{
			// Damage and shield customizations become multipliers (value plus one); the army value
			// is added to the 10 shield points per soldier.
			this.customDmg = this.CustomizationValue(0) + 1;
			this.customShield = this.CustomizationValue(1) + 1;
			this.customShieldFromArmy = this.CustomizationValue(2);
		}

		public override bool Activate()
		{
			if (this.hero.Stance == HeroStance.OnMountDismounting)
			{
				return false;
			}
			this.Protect(this.hero.LocalEntity);
			return true;
		}

		public override bool Activate(Vector3 pos)
		{
			if (this.hero.Stance == HeroStance.OnMountDismounting)
			{
				return false;
			}
			// Only the first allied mover the finder returns is protected; with none, nothing is
			// created and false is returned.
			List<Entity> entities = QTree.QuadTreeFinder.FindCircle(pos.ToVec2XZ(), skillParent.ExplosionRange);
			foreach (Entity entity in entities)
			{
				if (entity.EntityTeam != hero.EntityTeam || !entity.IsMover)
					continue;

				Protect(entity);

				return true;
			}
			return false;
		}

		private void Protect(Entity entity)
		{
			float dmg = ScaleToAP(this.CalcStr(this.dmgStr) * customDmg);
			// Stored before CreateSpawn because OnShieldCreate reads it when the spawn reports
			// creation.
			lastProtectTarget = entity;
			lastShield = Singleton<SpawnManager>.instance.CreateSpawn(skillParent, entity.Position, skillParent.skillData.usedSpawns[0], new SpawnCreatedEvent(this.OnShieldCreate));
			if (lastShield != null)
			{
				// The spawn receives the protected entity's Id as its only command string.
				lastShield.Commands = new string[]
				{
					entity.Id.ToString()
				};
			}
			if (lastShield != null)
			{
				// GetSkill(0) must be LeadingCavalry, or the cast throws. Example: formula 200,
				// customShield 1, army customization 0 and 5 soldiers give 200 + 10 * 5 = 250.
				float shieldVal = this.CalcStr(this.shieldStr) * customShield + (10 + customShieldFromArmy) * ((LeadingCavalry)this.hero.GetSkill(0).ScriptableSkill).CalcSolidersCount();
				// Marks MaxLife minus shieldVal as lost; with MaxLife 1000 and shieldVal 250, 750
				// is marked.
				lastShield.Controller.SetLostEntityLife(lastShield.MaxLife - shieldVal);
				lastShield.LifeTime = skillParent.WorkTime;
			}
			EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects.At(UsedFx.ChangeExplosion), EffectManager.Transform, entity.Position, Quaternion.identity, -1);
		}

		private void OnShieldCreate(ISpawnControllable spawn)
		{
			lastShield = spawn;
			var redir = new DamageRedirectInfo
			{
				dmgFactor = 1,
				target = this.lastShield
			};
			// Registers a redirection with factor 1 from the protected entity to the shield.
			lastProtectTarget.Controller.AddDamageRedirection(redir);
			// Fires 0.2 s before the shield's LifeTime of WorkTime ends, matching the 0.2 s slide;
			// WorkTime 4 gives 3.8 s.
			skillParent.RunFunAfterTime(this.DmgAfterShield, skillParent.WorkTime - 0.2f);
		}

		private void DmgAfterShield()
		{
			// Without a shield, only the explosion effect plays at the target and no damage is
			// dealt.
			if (lastShield == null)
			{
				EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.ChangeExplosion), EffectManager.Transform, this.lastProtectTarget.Position, Quaternion.identity, -1);
				return;
			}
			List<Entity> entities = QTree.QuadTreeFinder.FindCircle(lastProtectTarget.Position.ToVec2XZ(), skillParent.SecondaryRange);
			foreach (Entity entity in entities)
			{
				// Allies and untargetable entities are skipped; the break below means only the
				// first enemy found is hit.
				if (entity.EntityTeam == this.hero.EntityTeam || !entity.IsTargetable)
				{
					continue;
				}
				float dmg = ScaleToAP(this.CalcStr(this.dmgStr) * customDmg);
				if (this.lastShield.Life > 0f)
				{
					// Half the shield's remaining life is added: base 100 with 60 shield life left
					// deals 130; a shield at 0 or less adds nothing.
					dmg += this.lastShield.Life * 0.5f;
				}
				entity.Controller.HandleHit(dmg, this.hero, this.skillParent);
				entity.Controller.HandleEntityBoost(this.stun);
				
				Transform bullet = EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.ShieldBullet), EffectManager.Transform, lastProtectTarget.Position, Quaternion.identity, -1);
				bullet.LookAt(entity.Position, Vector3.up);
				bullet.GetOrAddComponent<Autodestroy>().liveTime = 0.2f;
				
				// Damage is already applied; the coroutine only moves the visual bullet, hosted by
				// GameManager.
				Singleton<Assets.game.GameManager>.instance.StartCoroutine(SlideShield(bullet, entity, lastProtectTarget.Position, 0.2f));

				break;
			}
		}

		private IEnumerator SlideShield(Transform bullet, Entity entity, Vector3 startPos, float slideTime)
		{
			const int steps = 10;
			float stepsInterval = slideTime / steps;
			for (int i = 0; i < steps; i++)
			{
				// t is i / 9, so step 0 sits at the start and step 9 lands exactly on the target;
				// reading entity.Position each step follows a moving target. 0.2 s over 10 steps
				// waits 0.02 s per step.
				bullet.position = Vector3.Lerp(startPos, entity.Position, (float)i / (steps - 1));
				yield return new WaitForSeconds(stepsInterval);
			}
			// The explosion effect and sound play at the target after the last wait, about 0.2 s
			// after launch.
			EffectManager.CreateFxEffect<Transform>(this.skillParent.FXEffects.At(UsedFx.ChangeExplosion), EffectManager.Transform, entity.Position, Quaternion.identity, -1);
			AudioEvent audioEvent = skillParent.GetAudioEvent(SkillAudioEventCode.EredinShieldExplode);
			AudioEmitterManaged audioEmitter = Singleton<AudioManager>.instance.PlaySpecialEvent(entity, audioEvent, entity.Position, float.PositiveInfinity);
		}

		private enum UsedFx
		{
			ChangeExplosion,
			ShieldBullet
		}
	}
}
