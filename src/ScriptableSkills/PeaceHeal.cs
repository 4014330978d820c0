/*
 * Heals movers that keep being targeted without fighting. Activate records each mover with the
 * time it was last seen. A Checkout loop, rescheduled every second, drops movers not seen for 1.5
 * seconds and heals those tracked for about three seconds, with a following heal effect. A tracked
 * mover is unsubscribed and dropped once it dies, casts, attacks or takes more than 1 damage. The
 * Hashtable of PeaceHealData keyed by mover is the state shared by Activate, Checkout and the
 * event handlers.
 */
namespace ScriptableSkills
{
	using System;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using Assets._Controllable.BasicEntity;
	
	public class PeaceHeal : ScriptableSkill
	{
		Hashtable entitiesToTarget;
		float heal;
		
		public PeaceHeal()
		{
		}
		
		/// <summary>
		/// Inherited from Skill
		/// </summary>
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			entitiesToTarget = new Hashtable();
			// The heal amount is computed once here, not on each heal.
			heal = CalcStr(skillParent.GetScriptableValue(Assets._Common.SkillDescriptionStatisticType.Heal));		
		}
		
		public override void OnEnableSkill (Skill skill)
		{
			base.OnEnableSkill (skill);
			// Starts the Checkout loop, which reschedules itself every second.
			skillParent.RunFunAfterTime(Checkout, 1f);
		}
		
		/// <summary>
		/// Activate skill targetting on certain target
		/// </summary>
		public override bool Activate(IEntityControllable target)
		{
			if(target != null && target.IsMover && target.IsTargetable)
			{				
				Mover mover = (Mover)target.LocalEntity;
				// A tracked mover only refreshes its last-seen time; a new one also gets its hit
				// and state handlers, so each mover is subscribed once.
				if(entitiesToTarget.Contains(mover))
				{
					PeaceHealData data = (PeaceHealData)entitiesToTarget[mover];
					data.lastCapture = Time.time;
				}
				else
				{
					PeaceHealData data = new PeaceHealData();
					data.lastCapture = Time.time;
					entitiesToTarget[mover] = data;
					
					RegisterBattleChecks(mover);
				}
			}
			return true;
		}
		
		public void Checkout()
		{
			List<Mover> toRemove = null;
			
			foreach(DictionaryEntry entry in entitiesToTarget)
			{
				PeaceHealData data = (PeaceHealData)entry.Value;
				Mover mover = (Mover)entry.Key;
				
				// Not seen for over 1.5 seconds. Removal waits until after the loop, because the
				// Hashtable can't change while it is enumerated.
				if(data.lastCapture + 1.5f < Time.time)
				{
					if(toRemove == null) toRemove = new List<Mover>();
					toRemove.Add(mover);
				}
				else
				{
					// A captureStart of 0 means not started; the first Checkout sets it. With
					// start 10.0 and checks each second, the first heal comes at 13.0.
					if(data.captureStart <= 0) data.captureStart = Time.time;
					if(data.captureStart + 2.999f < Time.time)
					{
						mover.Controller.HandleSupport(heal, mover, skillParent);
						// One effect per mover: made on the first heal with a 1.1 s life, just
						// over the 1 s Checkout interval. Later heals call Reset on it instead.
						if(data.healAutodestroy == null)
						{
							Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, mover.Rotation, -1) ;
							PositionFollow follow = fxEffect.GetComponent<PositionFollow>() ?? fxEffect.gameObject.AddComponent<PositionFollow>();
							follow.target = mover.Trans;
							data.healAutodestroy = fxEffect.GetComponent<Autodestroy>() ?? fxEffect.gameObject.AddComponent<Autodestroy>();
							data.healAutodestroy.liveTime = 1.1f;
						}
						else data.healAutodestroy.Reset();
					}
				}
			}
			
			if(toRemove != null)
			{
				foreach(Mover mover in toRemove) ClearHealNUnregBattleChecks(mover);
			}
			
			skillParent.RunFunAfterTime(Checkout, 1f);
		}
		
		void RegisterBattleChecks(Mover mover)
		{
			mover.onRecieveHit += OnReceiveHit;
			mover.onStateChanged += OnStateChange;
		}
		
		void ClearHealNUnregBattleChecks(Mover mover)
		{
			mover.onRecieveHit -= OnReceiveHit;
			mover.onStateChanged -= OnStateChange;
			entitiesToTarget.Remove(mover);
		}
		
		void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
		{
			// Dying, casting or attacking ends tracking; the mover must be captured again through
			// Activate.
			if(after == EntityState.Dead || after == EntityState.Cast || after == EntityState.Attack)
			{
				ClearHealNUnregBattleChecks((Mover)entity.LocalEntity);
			}
		}
		
		void OnReceiveHit(IEntityControllable entity, float dmg, IAttackerControllable arg3, Skill arg4)
		{
			// Hits of 1 damage or less don't interrupt healing.
			if(dmg > 1f) ClearHealNUnregBattleChecks((Mover)entity.LocalEntity);
		}
		
		/// <summary>
		/// Per-mover tracking state; captureStart stays 0 until the first Checkout after capture.
		/// </summary>
		public class PeaceHealData
		{
			public float captureStart;
			public float lastCapture = -1f;
			public Autodestroy healAutodestroy;
		}
	}
}
