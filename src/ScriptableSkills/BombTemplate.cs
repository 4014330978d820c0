/*
 * Base for bomb-style scriptable skills. All three Activate overloads ignore their arguments, call
 * the overridable BombActivate hook and return true.
 */
using UnityEngine;

namespace ScriptableSkills
{
    public class BombTemplate : ScriptableSkill
    {
        public override void Initialize(string[] commands, Skill skillParent)
        {
            base.Initialize(commands, skillParent);
        }


        /// <summary>
        /// Empty here, so a bomb that does not override this activates with no effect.
        /// </summary>
        public virtual
		void
		BombActivate()
		{
		}

        public override bool
		Activate()
		{
			BombActivate();
			
			return true;
		}
		
		public override bool
		Activate(Vector3 beg, Vector3 end)
		{
            BombActivate();
            
            return true;
		}
		
		public override bool
		Activate(Vector3 pos)
		{
            BombActivate();
            
            return true;
		}
    }
}
