/*
 * Hits the tower nearest the sender with 100000 damage at setup, then counts hero contact while
 * that tower is dead. The timing follows CaptureTower: a gap longer than WorkTime since the last
 * hero contact restarts the count. Once a hero has kept contact longer than WorkTime, a
 * RebuildBalist quest event carries the tower.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.Tower;


namespace ScriptableSkills
{
	public class RebuildBalist : ScriptableSkill
	{
		private float startCaptureTime;
		private float lastCaptureTime;
		private Tower closestTower;

		public RebuildBalist()
		{
		}

		public override void Initialize(string [] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			Tower [] towers = (Tower [])GameObject.FindObjectsOfType(typeof(Tower));

			closestTower = towers[0];
			float dist = (skillParent.Sender.Position - towers[0].Position).sqrMagnitude;

			for (int i = 1; i < towers.Length; ++i)
			{
				float tmpDist = (skillParent.Sender.Position - towers[i].Position).sqrMagnitude;

				if (tmpDist < dist)
				{
					closestTower = towers[i];
					dist = tmpDist;
				}
			}

			closestTower.Controller.HandleHit(100000f, skillParent.Sender, skillParent, false);
		}

		public override bool Activate(IEntityControllable target)
		{
			if (closestTower.State != EntityState.Dead)
			{
				return false;
			}

			//prolog
			if (lastCaptureTime + skillParent.WorkTime < Time.time)
			{
				startCaptureTime = Time.time;
			}

			if (target != null && target.EntityType == EType.Hero)
			{
				lastCaptureTime = Time.time;

				if (startCaptureTime + skillParent.WorkTime < Time.time)
				{
					// The event repeats on every later hero contact until a gap resets the timer.
					Singleton<QuestManager>.instance.SendQuestEvent(new QuestEvent(QuestEvent.EventType.RebuildBalist, closestTower));
				}
			}

			return true;
		}
	}
}
