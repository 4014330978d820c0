/*
 * Skill that, when activated on a hero, grants attack-speed and move-speed boosts each worth half
 * the hero's base value. The boosts last for the parent skill's WorkTime. It also attaches a
 * following visual effect with the same lifetime and switches its sender off after a deltaTime
 * delay. Initialize must run before Activate, since it builds the two boost objects that Activate
 * fills in.
 */
namespace ScriptableSkills
{
	using UnityEngine;
	using Assets._Controllable.BasicEntity;
	
	public class BerserkBonus : ScriptableSkill
	{
		/// <summary>
		/// Fraction of the base stat that is added: base attack speed 1.2 gives a boost of 0.6.
		/// </summary>
		float speedBonus = 0.5f;
		Assets._Controllable._EntityPreferences.EntityBoost aSpeedBoost;
		Assets._Controllable._EntityPreferences.EntityBoost mSpeedBoost;
		
		public BerserkBonus()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// Both boosts start at 0 and last WorkTime, with separate ids NameHashCode + 10 and +
			// 11; Activate sets their values.
			aSpeedBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.ASpeed, skillParent.WorkTime, skillParent.Sender, skillParent, "aspeed", skillParent.NameHashCode + 10, 1);
			mSpeedBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.MSpeed, skillParent.WorkTime, skillParent.Sender, skillParent, "mspeed", skillParent.NameHashCode + 11, 1);
		}
		
		public override bool Activate(IEntityControllable target)
		{
			if(target != null && target.EntityType == EType.Hero)
			{
				Debug.Log("BerserkBonus");
				// The sender is deactivated after a delay of the current frame's deltaTime.
				Singleton<Assets.game.GameManager>.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				// Recomputed on every activation from the target's current base stats, overwriting
				// the values in the shared boost objects.
				aSpeedBoost.val = speedBonus * mover.AttackSpeedBase;
				mSpeedBoost.val = speedBonus * mover.MoveSpeedBaseValue;
				mover.Controller.HandleEntityBoost(aSpeedBoost);
				mover.Controller.HandleEntityBoost(mSpeedBoost);
				// effect section
				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, Quaternion.identity, -1);
					fxEffect.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					Autodestroy autodestroy = fxEffect.gameObject.GetOrAddComponent<Autodestroy>();
					// The effect lives exactly as long as the boost.
					autodestroy.liveTime = aSpeedBoost.activeTime;
					
					PowerUpsSupport.RegisterAutodestroy(mover.Id, autodestroy);
				}
				// end of effect section
			}
			// Reports success even when the target is null or not a hero.
			return true;
		}
		
		void Disable()
		{
			skillParent.Sender.Active = false;
		}
	}
}
