/*
 * Skill that, when activated on a hero, applies three boosts for the parent skill's WorkTime: a
 * flat 100 ability power, 0.25 cooldown reduction, and mana regen worth half the hero's current
 * mana regen. It then adds a following effect with the same lifetime and switches its sender off
 * after a deltaTime delay. Initialize builds the boosts, and Activate only fills in the mana
 * value, so Initialize must run first.
 */
namespace ScriptableSkills
{
	using UnityEngine;
	
	using Assets._Controllable.BasicEntity;
	
	public class PowerSurgeBonus : ScriptableSkill
	{
		Assets._Controllable._EntityPreferences.EntityBoost	powerBoost;
		Assets._Controllable._EntityPreferences.EntityBoost	manaRegBoost;
		Assets._Controllable._EntityPreferences.EntityBoost	cdBoost;
		
		/// <summary>
		/// Share of current mana regen that is granted: regen 4 gives a boost of 2.
		/// </summary>
		float manaRegFactor = 0.5f;
		
		public PowerSurgeBonus()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// Ids NameHashCode + 10, + 11 and + 12; only the mana boost's value changes later.
			powerBoost = new Assets._Controllable._EntityPreferences.EntityBoost(100f, true, Assets._Controllable._EntityPreferences.BoostType.AbilityPower, skillParent.WorkTime, skillParent.Sender, skillParent, "powerBoost", skillParent.NameHashCode + 10, 1);
			manaRegBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0f, true, Assets._Controllable._EntityPreferences.BoostType.ManaRegen, skillParent.WorkTime, skillParent.Sender, skillParent, "manaRegBoost", skillParent.NameHashCode + 11, 1);
			cdBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0.25f, true, Assets._Controllable._EntityPreferences.BoostType.CooldownReduction, skillParent.WorkTime, skillParent.Sender, skillParent, "cdBoost", skillParent.NameHashCode + 12, 1);
		}
		
		public override bool Activate(IEntityControllable target)
		{
			if(target != null && target.EntityType == EType.Hero)
			{
				Debug.Log("PowerSurgeBonus");
				// The sender is deactivated after a delay of the current frame's deltaTime.
				Singleton<Assets.game.GameManager>.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				// Read from ManaRegen when the skill activates; the cast to IHeroControllable
				// relies on the hero check above.
				manaRegBoost.val = manaRegFactor * ((IHeroControllable)mover).ManaRegen;
				mover.Controller.HandleEntityBoost(manaRegBoost);
				mover.Controller.HandleEntityBoost(powerBoost);
				mover.Controller.HandleEntityBoost(cdBoost);
				// effect section
				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform fxEffect = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], Singleton<EffectManager>.instance.trans, mover.Position, Quaternion.identity, -1);
					fxEffect.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					Autodestroy autodestroy = fxEffect.gameObject.GetOrAddComponent<Autodestroy>();
					// The effect lasts WorkTime, the same as the boosts.
					autodestroy.liveTime = skillParent.WorkTime;
					
					// Registered with PowerUpsSupport under the mover's id.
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
