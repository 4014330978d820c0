/*
 * Reads how many stacks of a named effect a target currently carries. SetTarget must be called
 * first to supply the target and effect name. GetStackCountForTarget picks the target's boost list
 * for stackType and returns the stack count of the first boost whose name contains the effect
 * name, or 0 when there is none.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using System.Collections.Generic;


public class StackEffect : MonoBehaviour
{
	public BoostType stackType;
	public Transform partToFowDeactivate;

	protected string effectName;
	protected IEntityControllable target;
	protected Transform trans;


	public float refreshInterval = 1.0f;
	protected float lastRefresh;

	void Awake()
	{
		this.trans = this.transform;
	}

	public virtual void SetTarget(IEntityControllable target, string effectName)
	{
		this.effectName = effectName;
		this.target = target;

	}

	/// <summary>
	/// AbilityPower and Armor cast the target to IHeroControllable, and MSpeed casts it to
	/// IMoverControllable, so stackType must suit the target's type. An unknown type logs an error
	/// and reads NonEffectBoosts.
	/// </summary>
	public int GetStackCountForTarget()
	{
		int stackCount = 0;
		List<EntityBoost> boosts = null;

		switch (stackType)
		{
			case BoostType.AbilityPower:
				boosts = ((IHeroControllable)target).AbilityPowerBoosts;
				break;
			case BoostType.Armor:
				boosts = ((IHeroControllable)target).ArmorBoosts;
				break;
			case BoostType.None:
				boosts = target.NonEffectBoosts;
				break;
			case BoostType.MSpeed:
				boosts = ((IMoverControllable)target).MoveSpeedBoosts;
				break;
			case BoostType.LifeRegen:
				boosts = target.RegenBoosts;
				break;
			default:
				boosts = target.NonEffectBoosts;
				Debug.LogError("Not deffinied stack type for StackEffect");
				break;
		}

		for (int i = 0; i < boosts.Count; i++) //set stackCount from boost
		{
			// This is a substring match, so the first boost whose name merely contains effectName
			// decides the count.
			if (boosts[i].Name.Contains(effectName))
			{
				stackCount = boosts[i].stackCount;
				break;
			}
		}

		return stackCount;
	}

	public IEntityControllable Target
	{
		get
		{
			return target;
		}
	}
}
