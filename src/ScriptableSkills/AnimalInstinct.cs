/*
 * Runs a leap skill that makes a second jump. Activate slides the hero to the clicked point.
 * OnBulletHit stuns and damages enemy heroes it touches, and in Stance1 it pulls the hero to
 * touching distance and ends the bullet early. OnBulletExplode schedules AfterJump half a second
 * later and opens a 3.5 second window. In that window AfterJump waits for a move or attack order,
 * then leaps toward it, hitting and stunning enemies along the way.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;
using Assets._Common;

namespace ScriptableSkills
{
	public class AnimalInstinct : ScriptableSkill
	{
		
		string dmgStr;
		string stunTimeStr;
		string secondDmgStr;
		
		IEntityControllable lastVictim;
		
		EntityBoost secondStun;
		
		Vector3 startPos, endPos;
		float jumpTimeLimit;
		
		
		/// <summary>
		/// The three command strings are read by position: damage, stun time, then second-jump
		/// damage.
		/// </summary>
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
			
			dmgStr = commands[0];
			stunTimeStr = commands[1];
			secondDmgStr = commands[2];
			
			// One boost object is built here and reused for every enemy that AfterJump hits.
			secondStun = new EntityBoost(1, false, BoostType.Stunned, 1, hero, skillParent);
		}
		
		public override bool Activate(Vector3 beg, Vector3 end)
		{
			
			hero.Controller.SlideToPosition(end, 0.2f);
			
			startPos = hero.Position;
			endPos = end;
			
			return true;
		}
		
		public override void OnBulletHit(IEntityControllable target)
		{
			base.OnBulletHit(target);
			
			// Only enemy heroes count; allies, minions and other entity types are ignored.
			if(target.EntityTeam == hero.EntityTeam || target.EntityType != EType.Hero) return;
			
			lastVictim = target;
			
			if(target.IsMover)
			{
				EntityBoost stunned = new EntityBoost(1, false, BoostType.Stunned, CalcStr(stunTimeStr), hero, skillParent);
				target.Controller.HandleEntityBoost(stunned);
			}
			
			float dmg = CalcStr(dmgStr);
			dmg = ScaleToAP(dmg);
			
			target.Controller.HandleHit(dmg, hero, skillParent);
			
			if(hero.Stance == (int)UsedStances.Stance1)
			{
				float dist = (hero.Position - target.Position).magnitude;
				// Puts the hero where the two radii just touch, or at its current distance if it
				// is already closer. Example: radii 0.5 and 0.5 at distance 4 gives a point 1 unit
				// from the target, on the hero's side.
				endPos = target.Position + (hero.Position - target.Position).normalized * Mathf.Min(hero.Radius + target.Radius, dist);
				hero.Controller.SlideToPosition(endPos, 0.1f);
				if(lastBullet != null && !lastBullet.IsExploded)
					lastBullet.ForceExplode();
			}
		}
		
		public override void OnBulletExplode(Vector3 pos)
		{
			base.OnBulletExplode(pos);
			
			skillParent.RunFunAfterTime(AfterJump, 0.5f);
			
			jumpTimeLimit = Time.time + 3.5f;
		}
		
		/// <summary>
		/// Stops if the hero is stunned, forced to move, dead, or past jumpTimeLimit. Without an
		/// attack target it waits for a move order, checking again every 0.01 s while the move
		/// target is within about 1.41 units (squared 2).
		/// </summary>
		private void AfterJump()
		{
			if(hero.IsStunned || hero.IsForcedToMove || hero.State == EntityState.Dead || jumpTimeLimit < Time.time) return;
			
			Vector3 endDir = Vector3.zero;
			float endDist = 0;
			if(hero.AttackTarget == null)
			{
				endDir = hero.MoveTargetPosition - hero.Position;
				endDist = endDir.sqrMagnitude;
				
				if(endDist < 2)
				{
					skillParent.RunFunAfterTime(AfterJump, 0.01f);
					return;
				}
			}
			else
			{
				endDir = hero.AttackTarget.Position - hero.Position;
				// Subtracts twice the squared radius so the leap stops short of the target.
				// Example: distance 5 and radius 0.5 gives 25 - 0.5 = 24.5, about 4.95, which is
				// then capped by Range.
				endDist = endDir.sqrMagnitude - 2 * hero.Radius * hero.Radius;
			}
			
			
			Vector3 endPos = endDir.normalized * Mathf.Min(Mathf.Sqrt(endDist), skillParent.Range) + hero.Position;
			
			// Searches a strip on the XZ plane, as wide as the hero's radius, from the hero to the
			// landing point.
			var find = QTree.QuadTreeFinder.FindInLine(new Vector2(hero.Position.x, hero.Position.z), new Vector2(endPos.x, endPos.z), hero.Radius);
			
			float dmg = CalcStr(secondDmgStr);
			dmg = ScaleToAP(dmg);
			
			foreach(var e in find)
			{
				if(e.IsTargetable && e.EntityTeam != hero.EntityTeam)
				{
					e.Controller.HandleHit(dmg, hero, skillParent);
					
					if(e.IsMover)
					{
						e.Controller.HandleEntityBoost(secondStun);
					}
				}
			}
			
			hero.Controller.SlideToPosition(endPos, 0.2f);
		}
		
	}
}
