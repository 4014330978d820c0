/*
 * Ticks the ReleaseMonsterTicker on the object named "GateLeverSpawn" plus a team: the hero's team
 * when a target is given, or the sender's last capturing team when there is no target.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace ScriptableSkills
{
	public class LeverGateActivatorSkill : ScriptableSkill
	{
		public LeverGateActivatorSkill()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{			
			base.Initialize(commands, skillParent);
		}

		public override bool Activate(IEntityControllable target)
		{
			// Non-hero targets tick nothing.
			if(target.EntityType != EType.Hero)
			{
				return false;	
			}
			
			GameObject.Find("GateLeverSpawn" + target.EntityTeam).GetComponent<ReleaseMonsterTicker>().Tick();
			
			return true;
		}

		public override bool Activate()
		{
			GameObject.Find("GateLeverSpawn" + ((IConquestPointControllable)skillParent.Sender).LastCaptureTeam).GetComponent<ReleaseMonsterTicker>().Tick();
			
			return true;
		}
	}
}
