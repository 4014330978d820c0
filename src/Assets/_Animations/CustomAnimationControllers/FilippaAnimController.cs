/*
 * Hero animator controller that pushes entity state, cast skill id and animator speed on each
 * field update and sends attack shuffle to the shared AttackShuffle float.
 */
using Assets._Controllable.BasicEntity;

namespace Assets._Animations.CustomAnimationControllers
{
    class FilippaAnimController : HeroCustomAnimController
    {
        public FilippaAnimController() { }

        protected override void SetAnimatorFields()
        {
            Defaults.SetEntityState(this);
            Defaults.SetCastSkillId(this);
            Defaults.SetSpeed(this);
        }

        protected override void SetAttackShuffleFloat(float value)
        {
            Defaults.SetAttackShuffleFloat(this, value);
        }
    }
}
