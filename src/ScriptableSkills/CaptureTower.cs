/*
 * Lets a hero capture the tower nearest the sender once that tower is dead. Initialize picks the
 * tower by squared distance. Each Activate restarts the timer when the last hero contact is older
 * than WorkTime; once a hero has kept contact longer than WorkTime, a CaptureTower quest event is
 * raised and the sender receives -10000 support.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.Tower;


namespace ScriptableSkills
{
	public class CaptureTower : ScriptableSkill
	{
		private float startCaptureTime;
		private float lastCaptureTime;
		private Tower closestTower;

		public CaptureTower()
		{
		}

		public override void Initialize(string [] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);

			Tower [] towers = (Tower [])GameObject.FindObjectsOfType(typeof(Tower));

			// At least one Tower must exist in the scene.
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
		}

		public override bool Activate(IEntityControllable target)
		{
			// Only a dead tower can be captured, and only while the sender is alive with at least
			// 1 life.
			if (closestTower.State != EntityState.Dead || skillParent.Sender.State == EntityState.Dead || skillParent.Sender.Life < 1f)
			{
				return false;
			}

			//prolog
			if (lastCaptureTime + skillParent.WorkTime < Time.time)
			{
				// With WorkTime 5, contacts at 100, 103 and 106 share one timer started at 100,
				// and the event fires at 106.
				startCaptureTime = Time.time;
			}

			if (target != null && target.EntityType == EType.Hero)
			{
				lastCaptureTime = Time.time;

				if (startCaptureTime + skillParent.WorkTime < Time.time)
				{
					Singleton<QuestManager>.instance.SendQuestEvent(new QuestEvent(QuestEvent.EventType.CaptureTower, target));

					skillParent.Sender.Controller.HandleSupport(-10000f, skillParent.Sender, skillParent);
				}
			}

			return true;
		}
	}
}
