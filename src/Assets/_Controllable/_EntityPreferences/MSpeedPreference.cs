/*
 * Works out a movement-speed modifier in which boosts do not add up: only the largest positive
 * stacked value and the most negative stacked value count, and their sum becomes boostValue.
 * AddBoost replaces any boost with the same id and raises its stack count by one, up to the
 * boost's cap. It keeps the list ordered by deactivation time, earliest first. It either updates
 * the two extremes in place or, when a boost was replaced, rebuilds them through RecalculateBoost.
 */
using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
	public class MSpeedPreference : SimplePreference
	{
		/// <summary>
		/// Largest stacked value seen so far; it stays at 0 when no boost is positive.
		/// </summary>
		protected float positiveValue;
		/// <summary>
		/// Most negative stacked value seen so far; it stays at 0 when no boost is negative.
		/// </summary>
		protected float negativeValue;

		public MSpeedPreference(float baseValue) : base(baseValue) {}

        public override void AddBoost(EntityBoost boost)
        {
            if(boost == (EntityBoost)null)
            {
                Debug.LogWarning("Added boost is NULL!");
                return;
            }

			if (logger != null)
			{
				if (boosts.Count == 0)
				{
					logger.OnFirstBoostAdded();
				}
				logger.OnPreeBoostAdded(FullValue);
			}

			int previousStackCount = 0;
			bool reAdded = false;
            for (int i = 0; i < boosts.Count; i++) //remove previous boosts with the same id
			{
				if (boosts[i].id == boost.id)
				{
					previousStackCount = boosts[i].stackCount;

					boosts.RemoveAt(i);
					reAdded = true;

					break;
				}
			}

			boost.Restart();
			// The stack carries over from the removed copy. For example, a previous stack of 2
			// with maxStackCount 3 gives 3, and a previous stack of 3 stays at 3. A boost that is
			// new gets 0 + 1 = 1.
			boost.stackCount = Mathf.Min(previousStackCount + 1, boost.maxStackCount);

			var insertIndex = 0;
			for (; insertIndex < boosts.Count; insertIndex++) //keep boosts sorted by deactivation time, earliest first
			{
				if (boosts[insertIndex].DeactivationTime >= boost.DeactivationTime)
					break;
			}
			boosts.Insert(insertIndex, boost);

			// A replaced boost may have held one of the extremes with its old stacked value, so
			// both extremes are rebuilt from the whole list instead of being updated in place.
			if (reAdded)
			{
				RecalculateBoost();
			}
			else
			{
				// Example: with positiveValue 0.2 and negativeValue 0, a value of 0.3 lifts
				// positiveValue to 0.3. A value of -0.1 then sets negativeValue, which gives
				// boostValue 0.2.
				float val = boost.val * boost.stackCount;

				if (positiveValue < val)
				{
					positiveValue = val;
				}
				else if (negativeValue > val)
				{
					negativeValue = val;
				}
				
				boostValue = positiveValue + negativeValue;

				FireOnPreferenceBoostRecalculated();
			}

			if (logger != null)
			{
				logger.OnAfterBoostAdded(baseValue, FullValue, boost);
			}
		}

		protected internal override void RecalculateBoost()
        {
			// Both extremes start from 0, so a boost list that is all positive leaves
			// negativeValue at 0, and an empty list gives boostValue 0.
			positiveValue = 0;
			negativeValue = 0;

			for (int i = 0; i < boosts.Count; i++)
			{
				var boost = boosts[i];

				float val = boost.val * boost.stackCount;
				if (positiveValue < val)
				{
					positiveValue = val;
				}
				else if (negativeValue > val)
				{
					negativeValue = val;
				}
			}
			boostValue = positiveValue + negativeValue;

            FireOnPreferenceBoostRecalculated();
        }

		public override void ClearBoosts()
		{
			base.ClearBoosts();

			// Both extremes are reset here so that later boosts are not compared against values
			// from boosts that were cleared.
			positiveValue = 0;
			negativeValue = 0;
		}
	}
}
