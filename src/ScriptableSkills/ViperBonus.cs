/*
 * Skill that arms a hero's next auto attack. Activate subscribes to the mover's
 * OnAutoAttackRelease. The first release unsubscribes, ends the effect and puts a life-regen
 * debuff on whoever was hit, which drains dmgOverTime over 5 seconds. If no attack comes,
 * DisableMoverBonus runs after WorkTime and does the same cleanup without the debuff. The
 * Hashtable maps each armed mover to its visual effect so cleanup can cut it short.
 */
namespace ScriptableSkills
{
	using System;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	using Assets._Controllable.BasicEntity;
	
	public class ViperBonus : ScriptableSkill
	{
		Hashtable autodestroyEffects;
		float dmgOverTime;
		Assets._Controllable._EntityPreferences.EntityBoost degen;
		const float degenTime = 5f;
		
		public ViperBonus()
		{
		}
		
		/// <summary>
		/// Inherited from Skill
		/// </summary>
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// initialize variables
			dmgOverTime = CalcStr(commands[0]);
			// Regen of -dmgOverTime/5 for 5 s: dmgOverTime 100 gives -20 per second, 100 in all.
			// One boost object serves every hit; only its Owner changes.
			degen = new Assets._Controllable._EntityPreferences.EntityBoost(-dmgOverTime/degenTime, false, Assets._Controllable._EntityPreferences.BoostType.LifeRegen, degenTime, skillParent.Sender, skillParent, string.Empty, -1, 1);
			autodestroyEffects = new Hashtable();
		}
		
		/// <summary>
		/// Activate skill targetting on certain target
		/// </summary>
		public override bool Activate(IEntityControllable target)
		{
			if(target != null && target.EntityType == EType.Hero)
			{
				Singleton<Assets.game.GameManager>.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				((Mover)mover.LocalEntity).OnAutoAttackRelease += OnAttackRelease;
				// effect section
				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, Quaternion.identity, -1);
					fxEffect.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					Autodestroy autodestroy = fxEffect.gameObject.GetOrAddComponent<Autodestroy>();
					autodestroy.liveTime = skillParent.WorkTime;
					
					// Keyed by target, the same object DisableMoverBonus later looks up as the
					// mover.
					autodestroyEffects[target] = autodestroy;
					
					PowerUpsSupport.RegisterAutodestroy(mover.Id, autodestroy);
				}
				// end of effect section
				Singleton<Assets.game.GameManager>.instance.StartFunctionAfterTime(DisableMoverBonus, skillParent.WorkTime, mover);
			}
			return true;
		}
		
		void OnAttackRelease(IAttackerControllable attacker, IEntityControllable target)
		{
			DisableMoverBonus((IMoverControllable)attacker);
			// Owner is set just before applying, so each debuff is credited to the hero that
			// struck.
			degen.Owner = attacker;
			target.Controller.HandleEntityBoost(degen);
		}
		
		void DisableMoverBonus(object arg)
		{
			IMoverControllable mover = (IMoverControllable)arg;
			
			((Mover)mover.LocalEntity).OnAutoAttackRelease -= OnAttackRelease;
			// effect section
			if(autodestroyEffects.Contains(mover))
			{
				((Autodestroy)autodestroyEffects[mover]).liveTime = 0f;
				// The entry is removed so a later call skips the effect.
				autodestroyEffects.Remove(mover);
			}
			// end of effect section
		}
		
		void Disable()
		{
			skillParent.Sender.Active = false;
		}
	}
}
