/*
 * Returns an array of getters, each producing a SimplePreference when invoked, so values are read
 * at call time, not when GetStats runs.
 */
using System;

namespace Assets._Controllable.Hero
{
    public interface IHeroInspectable
    {
        Func<Assets._Controllable._EntityPreferences.SimplePreference>[] GetStats();
    }
}
