/*
 * Skill that, when activated on a hero, raises armor and magic resist by the gap between each base
 * value and 0.9. It also adds life regen equal to the base regen, all for WorkTime. A following
 * visual effect runs for the same time, and the sender is switched off after a deltaTime delay.
 */
namespace ScriptableSkills
{
	using UnityEngine;
	
	using Assets._Controllable.BasicEntity;
	
	public class UnbreakableBonus : ScriptableSkill
	{
		Assets._Controllable._EntityPreferences.EntityBoost	armBoost;
		Assets._Controllable._EntityPreferences.EntityBoost	mResistBoost;
		Assets._Controllable._EntityPreferences.EntityBoost	hRegenBoost;
		
		/// <summary>
		/// Target level for armor and magic resist: base armor 0.3 gives a boost of 0.6, and base
		/// plus boost is 0.9. A base above 0.9 gives a negative boost.
		/// </summary>
		float resistLimit = 0.9f;
		
		public UnbreakableBonus()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// Three boosts with ids NameHashCode + 10, + 11 and + 12; each holds 0 until Activate
			// sets it.
			armBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.Armor, skillParent.WorkTime, skillParent.Sender, skillParent, "armBoost", skillParent.NameHashCode + 10, 1);
			hRegenBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.LifeRegen, skillParent.WorkTime, skillParent.Sender, skillParent, "hRegenBoost", skillParent.NameHashCode + 11, 1);
			mResistBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.MagicResist, skillParent.WorkTime, skillParent.Sender, skillParent, "mResistBoost", skillParent.NameHashCode + 12, 1);
		}
		
		public override bool Activate(IEntityControllable target)
		{
			if(target != null && target.EntityType == EType.Hero)
			{
				Debug.Log("UnbreakableBonus");
				// The sender is deactivated after a delay of the current frame's deltaTime.
				Singleton<Assets.game.GameManager>.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				armBoost.val = resistLimit - mover.ArmorBase;
				mResistBoost.val = resistLimit - mover.MagicResistanceBase;
				// Life regen boost equals the base regen: base 2 adds 2.
				hRegenBoost.val = mover.LifeRegenBase;
				mover.Controller.HandleEntityBoost(armBoost);
				mover.Controller.HandleEntityBoost(mResistBoost);
				mover.Controller.HandleEntityBoost(hRegenBoost);
				// effect section
				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, Quaternion.identity, -1);
					fxEffect.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					// This effect is not registered with PowerUpsSupport; it lives for WorkTime.
					fxEffect.gameObject.GetOrAddComponent<Autodestroy>().liveTime = skillParent.WorkTime;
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
