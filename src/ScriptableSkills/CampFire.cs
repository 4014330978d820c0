/*
 * Sets movers on fire: each activation applies an incineration boost of strength 1 and duration
 * 3.0 to the target.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Controllable._EntityPreferences;

namespace ScriptableSkills
{
	public class CampFire : ScriptableSkill
	{
		public CampFire()
		{
		}
		
		public override void Initialize(string[] commands, Skill skillParent)
		{
			base.Initialize(commands, skillParent);
		}

		public override bool Activate(IEntityControllable target)
		{			
			// Null, non-mover or already burning targets are skipped but still return true, so the
			// burn is not stacked.
			if(target == null || !target.IsMover || ((IMoverControllable)target).IsIncinerated)
			{
				return true;
			}
			
			IMoverControllable mover = (IMoverControllable)target;
			
			EntityBoost boost = new EntityBoost(1.0f, false, BoostType.Incineration,
				3.0f, skillParent.Sender, skillParent, "Camp fire burn", skillParent.NameHashCode + 10, 1);
			
			mover.Controller.HandleEntityBoost(boost);
			
			return true;
		}
	}
}
