
/*
 * Activating ends this hero's running spin through SpinningStrikeSupport.
 */
namespace ScriptableSkills
{
	public class StopSpinningStrike : ScriptableSkill
	{
		public StopSpinningStrike() {}
		
		public override bool Activate( )
		{
			SpinningStrikeSupport.StopSpinning(hero.Id);
			return true;
		}
	}
}
