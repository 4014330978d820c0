/*
 * Stops the hero's slot-1 skill by force-exploding the last bullet that skill spawned, if one has
 * been recorded.
 */
using Assets._Effects.Skills.ScriptableSkills;
using Assets._Controllable._EntityPreferences;
using UnityEngine;

namespace ScriptableSkills
{
	public class StopLifeLeech : ScriptableSkill
	{
		BulletEffect lastLeechBullet;

		public override void PostInitialize()
		{
			base.PostInitialize();
			
			// Subscribed once. The stored bullet is overwritten on every spawn and never cleared
			// here.
			hero.GetSkill(1).onCurrentBulletSpawn += OnLeechBulletSpawn;
		}

		void OnLeechBulletSpawn(BulletEffect bullet)
		{
			lastLeechBullet = bullet;
		}

		public override bool Activate()
		{
			if (lastLeechBullet != null)
			{
				lastLeechBullet.ForceExplode();
			}

			return true;
		}
	}
}
