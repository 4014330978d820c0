/*
 * Gives a hero life and mana regeneration boosts for the parent skill's work time, shows an effect
 * that follows the hero, and deactivates the sender after one frame's delta. Initialize parses
 * both amounts and builds both boosts once, so every activation hands the same boost objects to
 * the hero. Also defines GetOrAddComponent, used here and by CatBonus, and PositionFollow, which
 * pins an effect to a target each frame.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets.game;

namespace ScriptableSkills
{
	public class BearBonus : ScriptableSkill
	{
		private float manaRegen;
		private float healthRegen;
		
		private EntityBoost manaBoost;
		private EntityBoost healBoost;
		
		public BearBonus()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			// commands[0] gives the life regen and commands[1] the mana regen, both passed through
			// CalcStr.
			healthRegen = CalcStr(commands[0]);
			manaRegen = CalcStr(commands[1]);
			
			healBoost = new EntityBoost(healthRegen, true, BoostType.LifeRegen, 
				skillParent.WorkTime, skillParent.Sender, skillParent, "LifeRegen", skillParent.NameHashCode + 10, 1);

			manaBoost = new EntityBoost(manaRegen, true, BoostType.ManaRegen,
				skillParent.WorkTime, skillParent.Sender, skillParent, "ManaRegen", skillParent.NameHashCode + 10, 1);
		}

		public override bool Activate(IEntityControllable target)
		{			
			if(target != null && target.EntityType == EType.Hero)
			{
				GameManager.instance.StartFunctionAfterTime(Disable, Time.deltaTime);
				
				IMoverControllable mover = (IMoverControllable)target;
				// Only the life boost gets the hero as Owner before the boosts are applied.
				healBoost.Owner = mover;

				mover.Controller.HandleEntityBoost(healBoost);
				mover.Controller.HandleEntityBoost(manaBoost);

				if(CanMoverBeTheTargetOfVFX(mover))
				{
					Transform clone = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[0], EffectManager.instance.trans, mover.Position, Quaternion.identity);

					clone.gameObject.GetOrAddComponent<PositionFollow>().target = mover.Trans;

					Autodestroy ad = clone.gameObject.GetOrAddComponent<Autodestroy>();

					// The effect lives as long as the boost's active time.
					ad.liveTime = manaBoost.activeTime;

					// old ones gets destroyed early
					PowerUpsSupport.RegisterAutodestroy(mover.Id, ad);
				}
			}
			
			return true;
		}
		
		// disable skill instance
		private void Disable()
		{
			skillParent.Sender.Active = false;
		}
	}
}

public static class GameObjectExtensions
{
	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		// Returns the component of type T already on the object, or adds and returns a new one.
		T c = go.GetComponent<T>();
		
		if(c == null)
		{
			c = go.AddComponent<T>();
		}

		return c;
	}
}

public class PositionFollow : MonoBehaviour
{
	public Transform target;
	private Transform trans;

	private void Awake()
	{
		trans = transform;
	}

	private void Update ()
	{
		// Copies the target's position every frame and does nothing while either transform is
		// null.
		if(trans != null && target != null)
		{
			trans.position = target.position;
		}
	}
}
