/*
 * Skill that, when activated on a hero, grants attack-speed and move-speed boosts of speedBonus
 * times the hero's base values for WorkTime. Its visual effect follows both the hero's position
 * and rotation and lasts as long as the boost. The sender is switched off after a deltaTime delay.
 */
namespace ScriptableSkills
{
	using UnityEngine;
	
	using Assets._Controllable.BasicEntity;
	
	public class WolfBonus : ScriptableSkill
	{
		float speedBonus;
		Assets._Controllable._EntityPreferences.EntityBoost aSpeedBoost;
		Assets._Controllable._EntityPreferences.EntityBoost mSpeedBoost;
		
		public WolfBonus()
		{
		}
		
		/// <summary>
		/// Inherited from Skill
		/// </summary>
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// initialize variables
			speedBonus = CalcStr(commands[0]);
			// Both boosts start at 0 with ids NameHashCode + 10 and + 11; Activate sets their
			// values.
			aSpeedBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.ASpeed, skillParent.WorkTime, skillParent.Sender, skillParent, "aspeed", skillParent.NameHashCode + 10, 1);
			mSpeedBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.MSpeed, skillParent.WorkTime, skillParent.Sender, skillParent, "mspeed", skillParent.NameHashCode + 11, 1);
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
				// Recomputed on every activation from the target's current base stats.
				aSpeedBoost.val = speedBonus * mover.AttackSpeedBase;
				mSpeedBoost.val = speedBonus * mover.MoveSpeedBaseValue;
				mover.Controller.HandleEntityBoost(aSpeedBoost);
				mover.Controller.HandleEntityBoost(mSpeedBoost);
				// effect section
				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, Quaternion.identity, -1);
					fxEffect.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					// RotationFollow also turns the effect with the hero, by default around the
					// yaw axis only.
					fxEffect.gameObject.GetOrAddComponent<RotationFollow>().target = mover.Trans;
					Autodestroy autodestroy = fxEffect.gameObject.GetOrAddComponent<Autodestroy>();
					autodestroy.liveTime = aSpeedBoost.activeTime;
					
					PowerUpsSupport.RegisterAutodestroy(mover.Id, autodestroy);
				}
				// end of effect section
			}
			// Reports success whether or not a hero was given.
			return true;
		}
		
		void Disable()
		{
			skillParent.Sender.Active = false;
		}
	}
}
