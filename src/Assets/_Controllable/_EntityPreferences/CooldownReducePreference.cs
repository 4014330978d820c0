/*
 * Computes cooldown reduction as base plus boost plus items, capped at 0.5.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

namespace Assets._Controllable._EntityPreferences
{
    public class CooldownReducePreference : SimplePreference {

                public CooldownReducePreference(float baseValue) : base(baseValue) { }

        public override float FullValue {
            get {
                BoostCheck();

                // A sum of 0.7 returns 0.5, while negative sums pass through unchanged.
                return Mathf.Min(baseValue + boostValue + itemsValue, 0.5f);
            }
        }

    }
}
