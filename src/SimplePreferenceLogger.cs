/*
 * Relays one entity's value changes for a single BoostType to BattleLogger. Each OnPree call
 * stores the value before a boost is added or removed, and the matching OnAfter call sends that
 * stored value with the new one, so the pre call must come first or a stale value is reported.
 * Nothing is sent while the logger has that boost type switched off.
 */
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using System.Collections.Generic;
using UnityEngine;

public class SimplePreferenceLogger
{
	public Entity Entity;
	public BattleLogger Logger;
	public BoostType BoostType;

    /// <summary>
    /// Every constructed instance is appended here; this class never removes one.
    /// </summary>
    static List<SimplePreferenceLogger> loggers = new List<SimplePreferenceLogger>();

    SimplePreference preference;
    float beforeAdd, beforeRemoved;

	public SimplePreferenceLogger(Entity entity, BattleLogger logger, BoostType boostType, SimplePreference preference)
	{
		Entity = entity;
		Logger = logger;
		BoostType = boostType;
        this.preference = preference;
        loggers.Add(this);
	}
	
	public void OnFirstBoostAdded() {}
	public void OnLastBoostRemoved() {
		if(!Logger.IsBoostEnabled(BoostType))
			return;
	}
    public void OnPreeBoostAdded(float beforeV)
    {
        beforeAdd = beforeV;
    }
    public void OnAfterBoostAdded(float baseV, float afterV, EntityBoost boost)
    {
        if (!Logger.IsBoostEnabled(BoostType))
            return;
        Logger.Log_BoostReceive(Entity, boost, baseV, beforeAdd, afterV);
    }
    public void OnPreeBoostRemoved(float beforeV) {
        beforeRemoved = beforeV;
	}
    public void OnAfterBoostRemoved(float baseV, float afterV, EntityBoost boost) {
		if(!Logger.IsBoostEnabled(BoostType))
			return;
        Logger.Log_BoostRemove(Entity, boost, baseV, beforeRemoved, afterV);
	}
    public static void UpdateVaulesOfAllBoosts(){
        foreach (SimplePreferenceLogger l in loggers)
        {
            float full = l.preference.FullValue;
        }
        
    }
}
