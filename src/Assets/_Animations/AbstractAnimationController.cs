using System.Collections.Generic;
using Assets._Controllable.BasicEntity;
using UnityEngine;

namespace Assets._Animations
{
    /// <summary>
    /// Base of the animation components on a model. It finds the model's Animator, remembers the
    /// state the entity asked for last, and plays a temporary state over it until its time is up.
    /// A state is an EntityState value plus a custom animation number times CustomAnimFactor.
    /// </summary>
    public abstract class AbstractAnimationController : MonoBehaviour, IAnimationController
    {
        public const int CustomAnimFactor = 100000;

        protected readonly List<WeaponTrail> trails = new List<WeaponTrail>();

        private int finalState;
        private float finalSpeed = 1f;
        private int finalSpecialId = -1;
        private int finalStance;
        private AnimStateBoosts finalBoost;

        private bool isTemporaryState;
        private float temporaryStateEnd;

        public Animator animator { get; protected set; }

        public Animator Animator
        {
            get { return animator; }
        }

        /// <summary>
        /// Summary id of the last state set through SetState, whatever temporary state plays.
        /// </summary>
        public int CurrentFinalState
        {
            get { return CalculateStateSummaryId(finalState, finalSpecialId, finalStance, (int)finalBoost); }
        }

        public bool IsTemporaryState
        {
            get { return isTemporaryState; }
        }

        public virtual float AttackShuffleFloat { get; set; }

        /// <summary>
        /// One id per state, skill, stance and boost: state + 100 * (specialId + 1) + 1000 * stance
        /// + 10000 * boost, so the idle state (0, -1, 0, 0) is 0.
        /// </summary>
        public static int CalculateStateSummaryId(int state, int specialId, int stance, int animStateBoost)
        {
            return state + (specialId + 1) * 100 + stance * 1000 + animStateBoost * 10000;
        }

        public virtual void Awake()
        {
            animator = GetComponentInChildren<Animator>();
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            if (isTemporaryState && Time.time >= temporaryStateEnd)
            {
                isTemporaryState = false;
                PlayState(finalState, finalSpeed, finalSpecialId, finalStance, finalBoost);
            }
        }

        protected virtual void OnDestroy()
        {
        }

        public void AddTrail(WeaponTrail trail)
        {
            if (trail != null && !trails.Contains(trail))
                trails.Add(trail);
        }

        /// <summary>
        /// The animator only runs while the unit can be seen.
        /// </summary>
        public void OnUnitVisiblityChange(IEntityControllable entity, bool isVisible)
        {
            if (animator != null)
                animator.enabled = isVisible;
        }

        public void SetSlot(int slot)
        {
            if (animator != null)
                animator.SetInteger("Slot", slot);
        }

        public void SetSpeed(float speed)
        {
            if (animator != null)
                animator.speed = speed;
        }

        /// <summary>
        /// Remembered as the final state; it plays now unless a temporary state is playing, and
        /// otherwise once that one ends.
        /// </summary>
        public virtual void SetState(int state, float speed = 1f, int specialId = -1, int stance = 0, AnimStateBoosts animStateBoost = AnimStateBoosts.None)
        {
            finalState = state;
            finalSpeed = speed;
            finalSpecialId = specialId;
            finalStance = stance;
            finalBoost = animStateBoost;
            if (!isTemporaryState)
                PlayState(state, speed, specialId, stance, animStateBoost);
        }

        /// <summary>
        /// A new temporary state replaces the previous one; a time of 0 ends it on the next frame.
        /// </summary>
        public void SetTemporaryState(int state, float speed, float time)
        {
            isTemporaryState = true;
            temporaryStateEnd = Time.time + time;
            PlayState(state, speed, -1, finalStance, AnimStateBoosts.None);
        }

        /// <summary>
        /// Jumps straight into a state given by its summary id, at a point of it from 0 to 1.
        /// </summary>
        public virtual void SetInstantState(int state, float speed, float normalizedTime = 0)
        {
            if (animator == null)
                return;
            animator.SetInteger("State", state);
            animator.Play(state.ToString(), 0, normalizedTime);
            animator.speed = speed;
        }

        /// <summary>
        /// Trails draw while the unit attacks or casts.
        /// </summary>
        protected virtual void PlayState(int state, float speed, int specialId, int stance, AnimStateBoosts animStateBoost)
        {
            bool swinging = state == (int)EntityState.Attack || state == (int)EntityState.Cast;
            foreach (WeaponTrail trail in trails)
                if (trail != null)
                    trail.Emit = swinging;
        }
    }
}
