/*
 * Stops the hero's slot-2 skill by force-exploding the last bullet that skill spawned, if one has
 * been recorded.
 */
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class StopOrgy : ScriptableSkill
	{
		BulletEffect lastUltiBullet;

		public override void PostInitialize()
		{
			base.PostInitialize();

			// Subscribed once. The stored bullet is overwritten on every spawn and never cleared
			// here.
			hero.GetSkill(2).onCurrentBulletSpawn += OnUltiBulletSpawn;
		}

		void OnUltiBulletSpawn(BulletEffect bullet)
		{
			lastUltiBullet = bullet;
		}

		public override bool Activate()
		{
			if (lastUltiBullet != null)
			{
				lastUltiBullet.ForceExplode();
			}

			return true;
		}
	}
}
