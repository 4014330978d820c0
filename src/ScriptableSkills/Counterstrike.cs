/*
 * Slides the hero a short way and damages and stuns an enemy non-building the dash bullet reaches,
 * then ends the bullet. AfterDash sweeps the path once the 0.3-second slide is over. Activate
 * fixes damage and stun time per cast into fields that OnBulletHit reads. A separate passive entry
 * point grants life-regen and move-speed boosts and keeps a torso effect alive through an
 * Autodestroy timer while move-speed stacks remain. Any hero state change cuts that effect short.
 */
using System;
using QTree;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
	public class Counterstrike : ScriptableSkill
	{
		EntityBoost 	stun;
		EntityBoost 	fireRegenBoost, fireMoveBoost;
		
		string 			dmgStr;
		string 			stunBlindTimeStr;

		string 			fireRegenFactorStr;
		
		Vector3			beg;
		Vector3 		end;
		float 			dmg;
		float 			fireRegenFactor;

		public Counterstrike() {}

		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr 				= GetScriptableVal(0);
			stunBlindTimeStr 	= GetScriptableVal(1);
			fireRegenFactorStr 	= GetScriptableVal( 2 );
			fireRegenFactor 	= CalcStr( fireRegenFactorStr );
			
			// Stun time starts at zero and is set on each Activate.
			stun 		 		= new EntityBoost(1.0f, false, BoostType.Stunned, 0f, hero, skillParent);
		}

		float customDmgScale;
		float customStun;
		float customRange;
		bool bulletHit;
		
		public override void PostInitialize()
		{
			base.PostInitialize();
			fireRegenBoost = new EntityBoost(0f, true, BoostType.LifeRegen, 3, hero, hero.GetSkill(3), "FireRegenBoost");
			fireMoveBoost = new EntityBoost(1, true, BoostType.MSpeed, 1, hero, hero.GetSkill( 3 ), "FireMoveBoost");
			customDmgScale = CustomizationValue(0) + 1f;
			customStun = CustomizationValue(1);
			customRange = CustomizationValue(2);
			skillParent.Range += customRange;
			hero.LocalEntity.onStateChanged += OnStateChange;
		}

		Autodestroy passiveDestroyer;

		void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			if (passiveDestroyer != null) {
				// Setting the live time to zero cuts the passive effect's remaining life.
				passiveDestroyer.liveTime = 0;
			}
		}

		public void RecieveFireRegenBoost()
		{
			// Only the extra part of the factor is added: factor 1.5 on a base regen of 4 gives
			// +2.
			fireRegenBoost.val 	 = hero.LifeRegenBase * (fireRegenFactor - 1f);
			hero.Controller.HandleEntityBoost(fireRegenBoost);
			hero.Controller.HandleEntityBoost(fireMoveBoost);
			// The effect is created once and reused while passiveDestroyer is set. The corrupted
			// variant is chosen when the renderer's name contains Corrupt.
			if (passiveDestroyer == null) {
				Transform pideToAttch = hero.LocalEntity.MainRendererComponent.TorsoTransform;
				string name = hero.LocalEntity.MainRendererComponent.name;
				bool corrupt = name.Contains("Corrupt");
				Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[corrupt ? (int)UsedFX.PassiveCorrupted : (int)UsedFX.Passive], 
				                                                       pideToAttch, pideToAttch.position, pideToAttch.rotation, -1);
				passiveDestroyer = t.gameObject.GetOrAddComponent<Autodestroy>();
				passiveDestroyer.liveTime = 1f;
				passiveDestroyer.onBeforeAutoDestroy += OnBeforePassiveEffectDestroy;
			}
		}

		void OnBeforePassiveEffectDestroy(GameObject obj)
		{
			// While move-speed stacks remain, the timer restarts. Otherwise the effect gets one
			// more second with emission off, and the field is cleared so the next boost builds a
			// new one.
			if (GetStackCount(fireMoveBoost.name, hero.MoveSpeedBoosts) > 0) {
				passiveDestroyer.Reset();
			} else {
				passiveDestroyer.liveTime ++;
				passiveDestroyer.GetComponent<VFXController>().DisableEmission();
				passiveDestroyer.onBeforeAutoDestroy -= OnBeforePassiveEffectDestroy;
				passiveDestroyer = null;
			}
		}

		public override bool Activate(Vector3 beg, Vector3 end)
		{
			this.beg = beg;
			this.end = end;
			float blindTime = CalcStr(stunBlindTimeStr);
			stun.activeTime = blindTime + customStun;
			dmg = ScaleToAP(CalcStr(dmgStr)) * customDmgScale;
			// Only the local parameter is clamped. this.end keeps the unclamped point, and
			// AfterDash uses it for the sweep direction.
			end = GetClosestPossiblePos(end);
			hero.Controller.SlideToPosition(end, 0.3f);
			skillParent.RunFunAfterTime(AfterDash, 0.3f);
			Transform tr = hero.Trans;
			Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Trail], tr, tr.position, tr.rotation, -1);
			return true;
		}

		private void AfterDash()
		{
			Vector2 offset = new Vector2(end.x - beg.x, end.z - beg.z).normalized;
			System.Collections.Generic.List<Entity> victims = QuadTreeFinder.FindInLine(hero.QuadTreePosition, hero.QuadTreePosition + offset * skillParent.ExplosionRange, skillParent.ExplosionRange);
			foreach (Entity entity in victims) {
				if (lastBullet != null && !((CollidableBulletEffect)lastBullet).LineVictims.Contains(entity.Id)) {
					OnBulletHit(entity);
				}
			}
			DestroyBullet();
		}

		void DestroyBullet()
		{
			if (lastBullet != null && !lastBullet.IsExploded) {
				lastBullet.ForceExplode();
			}
		}
		
		public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit(target);
			// The early return when lastBullet reports exploded stops further hits once
			// DestroyBullet below has ended the bullet.
			if (!target.IsTargetable || target.EntityTeam == hero.EntityTeam || target.IsBuilding || lastBullet == null || lastBullet.IsExploded) {
				return;
			}
			target.Controller.HandleHit(dmg, hero, skillParent, false);
			target.Controller.HandleEntityBoost(stun);
			Transform tr = hero.Trans;
			Transform t = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.Hit], tr, tr.position, tr.rotation, -1);
			DestroyBullet();
			hero.Controller.SlideToPosition(hero.Position + hero.Trans.forward, 0f);
		}

		private enum UsedFX
		{   HitAround, Trail, Hit, Passive, PassiveCorrupted
		}
	}
}
