using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    /// <summary>
    /// Base of the hand-made animator controllers driven by parameters: every state change is
    /// written into animState, and the subclass copies the fields its animator uses into it.
    /// </summary>
    public abstract class CustomAnimControllerBase : AbstractAnimationController, IAnimDefaultable
    {
        /// <summary>
        /// The state the entity asked for, split into the values the animators read.
        /// </summary>
        public class AnimState
        {
            public int entityState;
            public int customAnimEnum;
            public int skillId = -1;
            public int stance;
            public float speed = 1f;
            public int animStateBoost;
        }

        private readonly AnimState state = new AnimState();
        private float attackShuffleFloat;

        public AnimState animState
        {
            get { return state; }
        }

        public override float AttackShuffleFloat
        {
            get { return attackShuffleFloat; }
            set
            {
                attackShuffleFloat = value;
                SetAttackShuffleFloat(value);
            }
        }

        protected override void PlayState(int state, float speed, int specialId, int stance, AnimStateBoosts animStateBoost)
        {
            base.PlayState(state, speed, specialId, stance, animStateBoost);
            if (animator == null)
                return;
            animState.entityState = state % CustomAnimFactor;
            animState.customAnimEnum = state / CustomAnimFactor;
            animState.skillId = specialId;
            animState.stance = stance;
            animState.speed = speed;
            animState.animStateBoost = (int)animStateBoost;
            SetAnimatorFields();
        }

        /// <summary>
        /// The animator of this kind has no states by id, so the state is played through its
        /// fields like any other.
        /// </summary>
        public override void SetInstantState(int state, float speed, float normalizedTime = 0)
        {
            PlayState(state, speed, -1, animState.stance, AnimStateBoosts.None);
        }

        protected abstract void SetAnimatorFields();

        protected abstract void SetAttackShuffleFloat(float value);
    }
}
