/*
 * Keeps at most one power-up effect per hero id: registering a new Autodestroy ends the previous
 * one, and registering null ends it and drops the entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ScriptableSkills
{
	public class PowerUpsSupport 
	{
		private static Dictionary<int,Autodestroy> autodestroys;

		public static void RegisterAutodestroy(int heroId, Autodestroy ad)
		{
			if(autodestroys == null)
			{
				autodestroys = new Dictionary<int, Autodestroy>();
			}

			Autodestroy currentAutodestroy = null;

			if(autodestroys.TryGetValue(heroId, out currentAutodestroy) && currentAutodestroy != null)
			{
				currentAutodestroy.liveTime = 0;
				currentAutodestroy.onAutoDestroy -= OnAutoDestroy;
			}

			if(ad != null)
			{
				autodestroys[heroId] = ad;
				ad.onAutoDestroy += OnAutoDestroy;
			}
			else
			{
				autodestroys.Remove(heroId);
			}
		}

		private static void OnAutoDestroy(GameObject obj, Autodestroy ad)
		{
			ad.onAutoDestroy -= OnAutoDestroy;

			foreach(KeyValuePair<int, Autodestroy> kv in autodestroys)
			{
				if(kv.Value == ad)
				{
					autodestroys.Remove(kv.Key);
					// The break comes right after Remove, because going on enumerating the changed
					// dictionary would throw.
					break;
				}
			}
		}
	}
}
