/*
 * Reports changes in one preference's full value. The constructor subscribes to the preference's
 * boost-recalculated event. Each time that event fires, the handler reads FullValue. If it differs
 * from the last value seen, the handler raises onFullValueChanged with the old and new values and
 * then stores the new one.
 */
using Assets._Controllable.BasicEntity;


namespace Assets._Controllable._EntityPreferences { 
    
    internal class StatObserver {
        public delegate void FullValueChangedHandler(SimplePreference preference, float fullValueBefore, float fullValueNow);
        public event FullValueChangedHandler onFullValueChanged;

        /// <summary>
        /// Starts at 0, so the first nonzero result reports 0 as the previous value.
        /// </summary>
        private float lastFullValue;
        private Entity entity;
        private SimplePreference preference;

        public StatObserver(Entity entity, SimplePreference pref) {
            this.entity = entity;
            preference = pref;
            pref.onPreferenceBoostRecalculated += pref_onPreferenceBoostRecalculated;
        }

        private void pref_onPreferenceBoostRecalculated(SimplePreference pref) {
            var newFullValue = pref.FullValue;
            if (lastFullValue != newFullValue) {
                if (onFullValueChanged != null)
                    onFullValueChanged(pref, lastFullValue, newFullValue);

                lastFullValue = newFullValue;
            }
        }

        ~StatObserver() {
            if (preference != null)
                preference.onPreferenceBoostRecalculated -= pref_onPreferenceBoostRecalculated;
        }

    }
}
