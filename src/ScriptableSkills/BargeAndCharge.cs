/*
 * Dashes the hero to a point, then knocks up, damages and stuns enemies the dash bullet touches.
 * After landing, a sweep catches any enemies the bullet missed. Activate builds the stun and
 * schedules AfterDash for when the slide ends, and AfterDash reuses OnBulletHit for the sweep.
 * Separately, an auto-attack start on a stunned mover grants a short attack boost. That boost
 * comes from brawlerBoost, which exists only after the delayed InitBrawlerBoost has run.
 */
using System.Collections.Generic;
using QTree;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace ScriptableSkills
{
	public class BargeAndCharge : ScriptableSkill
	{
		string	dmgStr;
		string 	stunEnemyTimeStr;
		string	stunZoltanTimeStr;

		Vector3 end;
		Vector3 beg;

		float	knockupTime = 0.5f;

		EntityBoost 	stun;
		EntityBoost		brawlerBoost;
		Transform		brawlerEffect;

		public BargeAndCharge() {}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			dmgStr 					= GetScriptableVal(0);
			stunEnemyTimeStr 		= GetScriptableVal(2);
			stunZoltanTimeStr 		= GetScriptableVal(1);

			((Hero)hero.LocalEntity).OnAutoAttackStart += BrawlerUpdate;
		}

		float customDmgScale;
		float customRange;
		float customStun;
		
		public override void PostInitialize()
		{
			// The boost is built one second after post-initialization, so brawlerBoost stays null
			// until then.
			skillParent.RunFunAfterTime(InitBrawlerBoost, 1f);
			customDmgScale = CustomizationValue(0) + 1f;
			customRange = CustomizationValue(1);
			customStun = CustomizationValue(2);
			skillParent.Range += customRange;
		}
		
		void InitBrawlerBoost()
		{
			brawlerBoost = new EntityBoost(0, true, BoostType.Attack, 1, hero, hero.GetSkill( 3 ));
		}

		void BrawlerUpdate(IAttackerControllable attacker, IEntityControllable target)
		{
			if (target.IsMover && ((IMoverControllable)target).IsStunned) {
				// The else branch below destroys brawlerEffect without clearing the field. Unity's
				// overloaded bool check treats the destroyed transform as missing, so the effect
				// is rebuilt on the next stunned target.
				if (!brawlerEffect && hero.IsVisible) {
					Transform t = hero.LocalEntity.MainRendererComponent.weaponBones[0];
					brawlerEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], t, t.position, t.rotation, -1);
				}
				// The boost value is a quarter of base damage: DamageBase 80 gives +20 attack.
				brawlerBoost.val = hero.DamageBase * 0.25f;
				hero.Controller.HandleEntityBoost(brawlerBoost);
			} else {
				if (brawlerEffect != null) {
					GameObject.Destroy(brawlerEffect.gameObject);
				}
			}
		}

		public override bool Activate(Vector3 beg, Vector3 end)
		{
			hero.Controller.SlideToPosition(end, knockupTime);
			skillParent.RunFunAfterTime(AfterDash, knockupTime);
			
			this.end = end;
			this.beg = beg;
			
			// The stun outlasts the knockup. A stun value of 1, knockupTime 0.5 and customStun
			// 0.25 give 1.75 seconds, so the enemy is still stunned after landing.
			stun = new EntityBoost(1, false, BoostType.Stunned, CalcStr(stunEnemyTimeStr) + knockupTime + customStun, hero, skillParent);
			SpinningStrikeSupport.StopSpinning(hero.Id);
			return true;
		}

		public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit(target);
			if (target.IsTargetable && target.EntityTeam != hero.EntityTeam && target.IsMover) {			
				float dmg = CalcStr(dmgStr);
				dmg = ScaleToAP(dmg) * customDmgScale;
				target.Controller.HandleHit(dmg, hero, skillParent, false);
				((IMoverControllable)target).Controller.FlyOverGround(2, knockupTime);
				target.Controller.HandleEntityBoost(stun);
			}
		}

		public void AfterDash()
		{
			if (lastBullet != null && !lastBullet.IsExploded) {
				// Sweeps from the hero's landing spot forward along the dash direction,
				// ExplosionRange long and wide. Entities listed in the bullet's LineVictims are
				// skipped so none takes the effects twice.
				Vector2 offset = new Vector2(end.x - beg.x, end.z - beg.z).normalized;
				List<Entity> victims = QuadTreeFinder.FindInLine(hero.QuadTreePosition, hero.QuadTreePosition + offset * skillParent.ExplosionRange, skillParent.ExplosionRange);
				foreach (Entity entity in victims) {
					if (lastBullet != null && !((CollidableBulletEffect)lastBullet).LineVictims.Contains(entity.Id)) {
						OnBulletHit(entity);
					}
				}
				DestroyBullet();
			}	
		}

		void DestroyBullet()
		{
			if (lastBullet != null && !lastBullet.IsExploded) {
				lastBullet.ForceExplode();	
			}
		}
		
		private enum UsedFX
		{
			Brawler
		}
	
	}
}
