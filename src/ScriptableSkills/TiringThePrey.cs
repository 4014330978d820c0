/*
 * Runs a pounce skill with a way to return. Activate slides the hero next to the target and may
 * heal it in Stance2. AfterJump, 0.2 s later, hits, applies bleeding, locks the attack target, and
 * for the local hero shows a marker at the starting point. JumpBack then checks every 0.01 s for
 * up to 3.5 s. A move order near the marker slides the hero back, and any other order is turned
 * back into attacking the same target. Auto-attacks also refresh bleeding on enemies that are
 * already bleeding.
 */
using UnityEngine;
using Assets.game;
using Assets._Controller;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;
using Assets._Manager;

namespace ScriptableSkills
{
	public class TiringThePrey : ScriptableSkill
	{
		
		EntityBoost bleeding;
		EntityBoost disarm;
		EntityBoost selfSilence;
		
		string dmgStr;
		string instaHealProgressStr;
		
		IEntityControllable lastTarget;
		Vector3 lastPos, lastTagetPos;
		float jumpTimeLimit;
		
		Transform backCircle;
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// Commands are read by position: damage first, then the heal fraction.
			dmgStr = commands[0];
			instaHealProgressStr = commands[1];
			
			bleeding = new EntityBoost(1, false, BoostType.Bleeding, 3, hero, skillParent);
			disarm = new EntityBoost(1, false, BoostType.Disarm, 5, hero, skillParent);
			
			((Hero)hero.LocalEntity).OnAutoAttackRelease += OnAutoAttack;
			
			selfSilence = new EntityBoost(1, false, BoostType.Silenced, 3, hero, skillParent);
		}
		
		public override void OnSkillDestroy()
		{
			base.OnSkillDestroy();
			
			if(backCircle)
				Object.Destroy(backCircle.gameObject);
		}
		
		private void OnAutoAttack(IAttackerControllable attacker, IEntityControllable victim)
		{
			// Only victims that are already bleeding get bleeding applied again, and only if the
			// hero is not blinded.
			if(hero.IsBlind || !victim.IsMover || !((IMoverControllable)victim).IsBleeding) return;
			
			victim.Controller.HandleEntityBoost(bleeding);
		}
		
		public override bool Activate(IEntityControllable target)
		{
			
			lastTarget = target;
			
			lastPos = hero.Position;
			
			// A point on the hero's side of the target, placed so the two radii just touch.
			lastTagetPos = target.Position + (hero.Position - target.Position).normalized * (hero.Radius + target.Radius);
			hero.Controller.SlideToPosition(lastTagetPos, 0.2f);
			
			skillParent.RunFunAfterTime(AfterJump, 0.2f);
			
			if(hero.Stance == (int)UsedStances.Stance2)
			{
				float heal = CalcStr(instaHealProgressStr);
				// The heal string is a fraction of MaxLife. Example: 0.1 with 800 max life heals
				// 80.
				hero.Controller.HandleSupport(heal * hero.MaxLife, hero, skillParent);
			}
			
			return true;
		}
		
		
		private void AfterJump()
		{
			float dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg);
			
			lastTarget.Controller.HandleHit(dmg, hero, skillParent);
			lastTarget.Controller.HandleEntityBoost(bleeding);
			
			lastTagetPos = hero.Position;
			
			
			hero.AttackTarget = lastTarget;
			
			skillParent.RunFunAfterTime(JumpBack, 0.5f);
			
			jumpTimeLimit = Time.time + 3.5f;
			
			// The marker is created once, only on the client that controls this hero, then reused
			// and hidden between uses. OnSkillDestroy removes it.
			if(backCircle == null && Singleton<PlayerManager>.instance.LocalHero != null  && Singleton<PlayerManager>.instance.LocalHero.Id == hero.Id)
			{
				backCircle = ((GameObject)Object.Instantiate(Resources.Load("ExplosionRange"))).transform;
				backCircle.transform.parent = Singleton<EffectManager>.instance.trans;
				backCircle.transform.localScale = new Vector3(0.205f, 1, 0.205f);
				backCircle.transform.rotation = Quaternion.identity;
				backCircle.gameObject.SetActive(false);
			}
			
			if(backCircle)
			{
				backCircle.position = lastPos;
				backCircle.gameObject.SetActive(true);
			}
			
			hero.Controller.HandleEntityBoost(selfSilence);
		}
		
		private void JumpBack()
		{					
			// Timeout or crowd control hides the marker and ends the checking.
			if(hero.IsStunned || hero.IsForcedToMove || hero.State == EntityState.Dead || jumpTimeLimit < Time.time)
			{
				if(backCircle)
				{
					backCircle.gameObject.SetActive(false);
				}
				
				return;
			}
			
			if(hero.AttackTarget == null)
			{
				// A move order farther than about 2.24 units (squared 5) from the start turns back
				// into attacking the target. A closer one slides the hero back.
				if((hero.MoveTargetPosition - lastPos).sqrMagnitude > 5)
				{
					hero.AttackTarget = lastTarget;
				}
				else 
				{
					if(backCircle)
					{
						backCircle.gameObject.SetActive(false);
					}
					
					hero.Controller.SlideToPosition(lastPos, 0.2f);
				
					return;
				}
				
			}
			else if(hero.AttackTarget.Id != lastTarget.Id)
			{
				hero.AttackTarget = lastTarget;
			}
			
			// Reschedules itself until one of the exits above returns.
			skillParent.RunFunAfterTime(JumpBack, 0.01f);
		}
		
	}
}
