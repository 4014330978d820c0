/*
 * Passes every SetState call unchanged to GeneratedAnimationController, including the default
 * specialId, stance and boost values.
 */
using UnityEngine;

public class HeroAnimationController : GeneratedAnimationController
{
	public override void SetState(int state, float speed, int specialId = -1, int stance = 0, AnimStateBoosts animStateBoost = AnimStateBoosts.None)
	{
		base.SetState(state, speed, specialId, stance, animStateBoost);
	}
}
