/*
 * Computes the speed value as base, boost and item parts summed after BoostCheck, never lower than
 * 0.4.
 */
using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
	public class ASpeedPreference : SimplePreference
	{
		public override float FullValue
		{
			get
			{
				BoostCheck();
				return Mathf.Max(baseValue + boostValue + itemsValue, 0.4f);
			}
		}

		public ASpeedPreference(float baseValue)
			: base(baseValue)
		{
		}
	}
}
