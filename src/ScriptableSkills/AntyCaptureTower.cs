/*
 * Marks a hero's position and strikes it in three stages with area arrow damage. Activate records
 * the hero and its position, shows a marker and schedules FirstBarrage with delay 2. Each stage
 * hits the marked spot, reads the hero's current position, marks it and schedules the next stage
 * with delay 1, ending with Flood. Each strike damages targetable entities outside the sender's
 * team within SecondaryRange.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
	public class AntyCaptureTower : ScriptableSkill
	{
		private enum UsedFx
		{
			Mark,
			Arrows
		}
		
		private Vector3 barragePosition;
		
		private IEntityControllable lastTarget;
		
		public AntyCaptureTower()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
		}

		public override bool Activate(IEntityControllable target)
		{			
			// Non-hero targets are refused and nothing is scheduled.
			if(target.EntityType != EType.Hero)
			{
				return false;
			}

			lastTarget = target;
			
			// Strikes trail the target: each later stage hits where the hero stood when the
			// previous stage fired.
			barragePosition = target.Position;
			
			MarkBarragePosition();
			
			//schedule first barrage
			skillParent.RunFunAfterTime(FirstBarrage, 2);			
			
			return true;
		}
		
		private void MarkBarragePosition()
		{
			Transform clone = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Mark], EffectManager.instance.trans, barragePosition, Quaternion.identity);
			
			// An existing Autodestroy on the effect is reused, otherwise one is added; its
			// lifetime 2 equals the delay before the first barrage.
			Autodestroy autodestroy = clone.GetComponent<Autodestroy>() ?? clone.gameObject.AddComponent<Autodestroy>();
			autodestroy.liveTime = 2;			
		}
		
		private void FirstBarrage()
		{
			SendArrows(barragePosition, 300);
			
			barragePosition = lastTarget.Position;
			
			MarkBarragePosition();
			
			skillParent.RunFunAfterTime(SecondBarrage, 1);
		}
		
		private void SecondBarrage()
		{
			SendArrows(barragePosition, 500);
			
			barragePosition = lastTarget.Position;
			
			MarkBarragePosition();
			
			skillParent.RunFunAfterTime(Flood, 1);
		}
		

		private void Flood()
		{
			// Three volleys of 100, at the marked spot and one unit off diagonally on either side,
			// so an entity inside overlapping circles is hit more than once.
			SendArrows(barragePosition, 100);
			SendArrows(barragePosition + new Vector3(1.0f, 0.0f, 1.0f), 100);
			SendArrows(barragePosition + new Vector3(-1.0f, 0.0f, -1.0f), 100);
		}
		
		private void SendArrows(Vector3 position, float damage)
		{
			Transform clone = EffectManager.CreateFxEffect<Transform>(skillParent.FXEffects[(int)UsedFx.Arrows], EffectManager.instance.trans, position, Quaternion.identity);

			System.Collections.Generic.List<Entity> circleContent =
				QTree.QuadTreeFinder.FindCircle(new Vector2(position.x, position.z), skillParent.SecondaryRange);

			foreach(Entity entity in circleContent)
			{				
				if(entity.IsTargetable && entity.EntityTeam != skillParent.Sender.EntityTeam)
				{
					entity.Controller.HandleHit(damage, skillParent.Sender, skillParent, false);
				}
			}
		}
	}
}
