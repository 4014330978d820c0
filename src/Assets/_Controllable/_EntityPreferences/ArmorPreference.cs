/*
 * Computes armor as base plus boost plus items, clamped to the range 0 to 1.
 */
using UnityEngine;

namespace Assets._Controllable._EntityPreferences
{
    public class ArmorPreference : SimplePreference {

        public ArmorPreference(float baseValue) : base(baseValue) { }


        public override float FullValue {
            get {
                BoostCheck();

                return Mathf.Clamp(baseValue + boostValue + itemsValue, 0f, 1f);
            }
        }
		

        public float FullValueUnreduced {
            get {
                BoostCheck();
				
                // No item value and no clamp, so base 0.8 plus boost 0.4 returns 1.2.
                return baseValue + boostValue;
            }
        }
    }
}
