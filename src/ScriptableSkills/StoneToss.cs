/*
 * Runs a thrown-stone skill with a passive revive. The bullet slows and damages enemy movers it
 * hits. When the hero dies while IsManualRespawning is set, Respawn runs 3 s later and brings the
 * hero back where it died. That starts a cooldown of roughly a minute. CheckManualRespawning sets
 * the flag only on the game master. It runs on death, on each hit or support the hero receives,
 * and one second after a revive.
 */
using UnityEngine;
using QTree;
using Assets.game;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using Assets._Manager;

namespace ScriptableSkills
{
	public class StoneToss : ScriptableSkill
	{	
		private enum UsedBullets : int 
		{
			SkillBullet = 0,
			Fist = 1,
			Rock = 2,
		}
		
		private enum UsedFX : int 
		{
			DustRing = 0,
		}
		
		/// <summary>
		/// Delay from death to the skill's revive. RespawnInterval is set slightly above it.
		/// </summary>
		private const float respawnTime = 3f;
		
		private EntityBoost enemySpeedB;
		
		private string dmgStr;
		private string slowStr;
		
		private Vector3 positionBeforeDeath;
		private float dmg;
		private float slowFactor;
		
		/// <summary>
		/// Game time until which a new revive at the death point is held back.
		/// </summary>
		private float nextAllowedRespawnInDeathplace;
		
		private float customDmg;
		private float customSlowTime;
		private float customSlow;
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			dmgStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Damage);
			slowStr = GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.Slow);
			
			// The slow duration comes from the skill's uptime value. PostInitialize later adds the
			// customization to it.
			float boostTime = CalcStr(GetScriptableVal(Assets._Common.SkillDescriptionStatisticType.SlowUptime));
			enemySpeedB = new EntityBoost(0, false, BoostType.MSpeed, boostTime, hero, skillParent);
			
			hero.LocalEntity.onStateChanged += OnStateChange;
			
			hero.Controller.onHandleHit += OnHandleHit;
			hero.Controller.onHandleSupport += OnHandleSupport;
		}
		
		public override void PostInitialize()
		{
			customDmg = CustomizationValue(0) + 1;
			customSlow = CustomizationValue(1);
			customSlowTime = CustomizationValue(2);
			
			enemySpeedB.activeTime += customSlowTime;
		}
		
		public override bool Activate(Vector3 beg, Vector3 end)
		{
			dmg = ScaleToAP(CalcStr(dmgStr)) * customDmg;
			slowFactor = CalcStr(slowStr) + customSlow;
			
			return true;
		}
		
		public override void OnBulletSpawn(BulletEffect bullet)
		{
			base.OnBulletSpawn(bullet);
			
			lastBullet.GetComponentInChildren<StoneTossTrollWeaponTarget>().JoinWeapon(hero);
		}
		
		public override void OnBulletHit(Assets._Controllable.BasicEntity.IEntityControllable target)
		{
			base.OnBulletHit(target);
			
			if(!target.IsTargetable || !target.IsMover || target.EntityTeam == hero.EntityTeam) return;
			
			IMoverControllable enemy = (IMoverControllable)target;
			// A negative speed boost scaled by base speed. Example: slowFactor 0.3 with base speed
			// 5 gives -1.5.
			enemySpeedB.val = -slowFactor * enemy.MoveSpeedBaseValue;
			enemy.Controller.HandleEntityBoost(enemySpeedB);
			
			enemy.Controller.HandleHit(dmg, hero, skillParent);
		}
		
		private void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			if(before == after) return;
			
			if( after == EntityState.Dead)
			{
				// Refreshes the flag before reading it, so the state at the moment of death
				// decides.
				CheckManualRespawning();
				
				positionBeforeDeath = HeightMap.CalcPositionWithHeight(hero.Position) + new Vector3(0, 0, 0.01f);
				
				if(hero.IsManualRespawning)
				{
					Singleton<GameManager>.instance.StartFunctionAfterTime(Respawn, respawnTime);
					
					hero.RespawnInterval = respawnTime + 0.1f;
					
					// A dust ring is spawned and made to follow the hero's transform.
					Transform fxObj = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFX.DustRing], Singleton<EffectManager>.instance.trans,
							hero.Position, Quaternion.identity);
					
					fxObj.gameObject.GetOrAddComponent<PositionFollow>().target = hero.Trans;
					hero.SetTemporaryAnimationState((int)UsedHeroAnimations.DeathPose, 1f, 0.5f);
				}
			}
		}
		
		private void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
		{
			CheckManualRespawning();
		}
		
		private void OnHandleSupport(float heal, IAttackerControllable supporter, Skill skill)
		{
			CheckManualRespawning();
		}
		
		private void Respawn()
		{
			if(hero.State == EntityState.Dead)
			{
				// Only the game master moves and revives the hero. Every client applies the
				// support call, the delayed position update and the camera move.
				if(NetworkManager.IsGameMaster)
				{
					hero.FixedPosition = positionBeforeDeath;
					hero.Controller.Respawn(positionBeforeDeath);
				}
				
				// Passes minus half of MaxLife as the support amount.
				hero.Controller.HandleSupport(hero.MaxLife * -0.5f, hero, skillParent);
				
				skillParent.RunFunAfterTime(UpdatePosition, 1);
				
				if(PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.Id == hero.Id)
				{
					CameraController.instance.SmoothLookAtPoint(hero.FixedPosition);
				}
				
				// Sets the cooldown to 63 s after the revive.
				nextAllowedRespawnInDeathplace = Time.time + 60 + 3;
			}
			else if( hero.State != EntityState.Dead && !NetworkManager.IsGameMaster)
			{
				nextAllowedRespawnInDeathplace = Time.time + 60 + 3;
				
				if(PlayerManager.instance.LocalHero != null && PlayerManager.instance.LocalHero.Id == hero.Id)
				{
					CameraController.instance.SmoothLookAtPoint(hero.FixedPosition);
				}
			}
		}
		
		/// <summary>
		/// Re-snaps the hero to terrain height and updates its quadtree entry one second after a
		/// revive, then re-checks the flag.
		/// </summary>
		private void UpdatePosition()
		{
			hero.Position = HeightMap.CalcPositionWithHeight(hero.Position);
			hero.LocalEntity.UpdateQTree(true);
			CheckManualRespawning();
		}
		
		private void CheckManualRespawning()
		{
			if(NetworkManager.IsGameMaster)
			{
				// True once the cooldown ends within respawnTime, and only if the hero is not
				// falling. Example: a revive at t=100 gives 163, so the flag turns on after t=160,
				// 60 s later.
				hero.LocalEntity.IsManualRespawning = nextAllowedRespawnInDeathplace < Time.time + respawnTime && !hero.IsFalling;
			}
		}
		
	}
}
