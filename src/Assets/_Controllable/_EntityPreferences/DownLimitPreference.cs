/*
 * Sums base, boost and item values after BoostCheck, and never returns less than the public
 * downLimit field.
 */
using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
	public class DownLimitPreference : SimplePreference
	{
		public float downLimit;

		public override float FullValue
		{
			get
			{
				BoostCheck();
				return Mathf.Max(baseValue + boostValue + itemsValue, downLimit);
			}
		}

		public DownLimitPreference(float baseValue)
			: base(baseValue)
		{
		}
	}
}
