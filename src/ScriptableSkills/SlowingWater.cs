/*
 * Slows movers: each activation on a targetable mover applies a boost of minus half its base move
 * speed for 1.0, so base speed 6 gives -3. Skipped targets still return true.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
	public class SlowingWater : ScriptableSkill
	{
		public SlowingWater()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{			
			base.Initialize(commands, skillParent);
		}

		public override bool Activate(IEntityControllable target)
		{			
			if(target == null || !target.IsMover || !target.IsTargetable)
			{
				return true;
			}
			
			IMoverControllable mover = (IMoverControllable)target;
			
			EntityBoost boost = new EntityBoost(-mover.MoveSpeedBaseValue * 0.5f, false, BoostType.MSpeed,
				1.0f, skillParent.Sender, skillParent, "Slowing water", skillParent.NameHashCode + 10, 1);
			
			mover.Controller.HandleEntityBoost(boost);
			
			return true;
		}
	}
}
