/*
 * Makes a hero invisible for the parent's work time and ends this early when the hero attacks,
 * casts or teleports. Activate applies the shared invisibility boost, subscribes to the hero's
 * auto-attack and state events, shows a following effect only to the local hero's team, schedules
 * the timed removal and deactivates the sender after one frame's delta. DisableMoverBonus undoes
 * the subscriptions, boost and effect, and it can run both from an event and from the timer for
 * the same hero. A released auto-attack also deals damage parsed from commands[0].
 */
using UnityEngine;
using System.Collections;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets._Controllable._EntityPreferences;
using Assets.game;

namespace ScriptableSkills
{
	public class CatBonus : ScriptableSkill
	{
		private float dmg;
		private EntityBoost invisibility;
		private Hashtable autodestroyEffects;
		
		public CatBonus()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			dmg = CalcStr(commands[0]);
			
			// The same boost instance is added on activation and removed in DisableMoverBonus.
			invisibility = new EntityBoost(-1, true, BoostType.ChanceToBeSeen, skillParent.WorkTime,
			                               skillParent.Sender, skillParent, string.Empty, -1, 1);

			autodestroyEffects = new Hashtable();
		}

		public override bool Activate(IEntityControllable target)
		{			
			if(target != null && target.EntityType == EType.Hero)
			{
				GameManager.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				
				mover.Controller.HandleEntityBoost(invisibility);
				
				((Mover)mover.LocalEntity).OnAutoAttackRelease += OnAttackRelease;
				((Mover)mover.LocalEntity).onStateChanged += OnStateChanged;

				if(PlayerManager.instance.LocalHero != null &&
				   PlayerManager.instance.LocalHero.EntityTeam == mover.EntityTeam)
				{
					Transform clone = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, mover.Position, Quaternion.identity);
					
					clone.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;
					
					Autodestroy ad = clone.gameObject.GetOrAddComponent<Autodestroy>();
					
					ad.liveTime = skillParent.WorkTime;

					// Effects are keyed by target so DisableMoverBonus can end them early; only
					// the local team's view stores one.
					autodestroyEffects[target] = ad;
					
					PowerUpsSupport.RegisterAutodestroy(mover.Id, ad);
				}
				else
				{
					// Other teams see no effect, and any effect still registered for this hero is
					// ended.
					PowerUpsSupport.RegisterAutodestroy(mover.Id, null);
				}

				GameManager.instance.StartFunctionAfterTime(
					DisableMoverBonus, skillParent.WorkTime, mover);
			}
			
			return true;
		}

		private void OnAttackRelease(IAttackerControllable attacker, IEntityControllable target)
		{
			// The bonus is removed first, so only the first released attack deals the extra
			// damage.
			DisableMoverBonus((IMoverControllable)attacker);

			target.Controller.HandleHit(dmg, attacker, skillParent, false);
		}

		private void OnStateChanged(EntityState before, EntityState after, IEntityControllable entity)
		{
			if(after == EntityState.Cast || after == EntityState.Teleport)
			{
				DisableMoverBonus((IMoverControllable)entity);
			}
		}

		private void DisableMoverBonus(object arg)
		{
			IMoverControllable mover = (IMoverControllable)arg;
			
			((Mover)mover.LocalEntity).OnAutoAttackRelease -= OnAttackRelease;
			((Mover)mover.LocalEntity).onStateChanged -= OnStateChanged;
			
			mover.Controller.HandleRemoveEntityBoost(invisibility);

			// Setting liveTime to 0 ends the effect; a second call for the same hero finds no
			// entry and only repeats the removals.
			if(autodestroyEffects.Contains(mover))
			{
				((Autodestroy)autodestroyEffects[mover]).liveTime = 0;
				autodestroyEffects.Remove(mover);
			}
		}
		
		// disable skill instance
		private void Disable()
		{
			skillParent.Sender.Active = false;
		}		
	}
}
