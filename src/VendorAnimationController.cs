/*
 * A vendor animation controller that sets its state to 0 right after the base setup.
 */
using UnityEngine;

public class VendorAnimationController : GeneratedAnimationController
{
	public override void Awake()
	{
		base.Awake();
		SetState(0);
	}
}
