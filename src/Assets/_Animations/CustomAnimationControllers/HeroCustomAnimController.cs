/*
 * Base for hero animator controllers. Start finds the Hero on this object or a parent, subscribes
 * to its bomb, potion, stun, move-speed, flight and respawn events and pushes the current move
 * speed; OnDestroy removes the same subscriptions. Each event becomes an animator trigger, bool or
 * float, and stun and bomb handling go through virtual methods so subclasses can replace the
 * default DefaultsHero calls.
 */
using System.Collections;
using System.Collections.Generic;
using Assets._Inventory.New;
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers
{
    abstract class HeroCustomAnimController : CustomAnimControllerBase
    {
        protected HeroCustomAnimController() { }

        /// <summary>
        /// Assigned only in Start, so it is null before Start runs; subclasses read it in their own
        /// Start after calling base.Start.
        /// </summary>
        public Hero Hero    { get; private set; }

        protected override void Start()
        {
            base.Start();
            Hero = GetComponent<Hero>();
            if (Hero == null)
                Hero = GetComponentInParent<Hero>();
            AttachToEntityEvents();
            // Pushes the move speed once at startup, but only if Hero.Inited is true; otherwise it
            // logs an error and leaves MoveSpeed unset until a speed change or respawn.
            SetMoveSpeedOnStart();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            DisconnectEvents();
        }

        private void SetMoveSpeedOnStart()
        {
            if (Hero.Inited)
                SetMoveSpeed();
            else
                Debug.LogError("[HeroCustomAnimController] Hero not initialized on my initialization.");
        }

        private void AttachToEntityEvents()
        {
            Hero.onBombUsed += Hero_onBombUsed;
            Hero.onStunned += Hero_onStunned;
            Hero.onStunEnded += Hero_onStunEnded;
            Hero.onPotionUsed += Hero_onPotionUsed;
            Hero.onMoveSpeedChanged += Hero_onMoveSpeedChanged;
            Hero.onFlyStart += Hero_onFlyStart;
            Hero.onFlyEnd += Hero_onFlyEnd;
            Hero.onRespawn += Hero_onRespawn;
        }

        private void DisconnectEvents()
        {
            // Hero is null if Start never ran, in which case nothing was subscribed and there is
            // nothing to remove.
            if (Hero == null)
                return;
            Hero.onBombUsed -= Hero_onBombUsed;
            Hero.onStunned -= Hero_onStunned;
            Hero.onStunEnded -= Hero_onStunEnded;
            Hero.onPotionUsed -= Hero_onPotionUsed;
            Hero.onMoveSpeedChanged -= Hero_onMoveSpeedChanged;
            Hero.onFlyStart -= Hero_onFlyStart;
            Hero.onFlyEnd -= Hero_onFlyEnd;
            Hero.onRespawn -= Hero_onRespawn;
        }

        private void Hero_onRespawn(Assets._Controllable.BasicEntity.IEntityControllable obj)
        {
            SetMoveSpeed(); // when respawned, it can be default
        }

        private void Hero_onPotionUsed(Hero arg1, Item arg2)
        {
            DefaultsHero.SetPotionUsedTrigger(this);
        }

        private void Hero_onStunned(Assets._Controllable.BasicEntity.IEntityControllable obj)
        {
            SetIsStunned(true);
        }

        private void Hero_onStunEnded(Assets._Controllable.BasicEntity.IEntityControllable obj)
        {
            SetIsStunned(false);
        }

        private void Hero_onBombUsed(Hero arg1, Item arg2)
        {
            SetBombUsedTrigger();
        }

        /// <summary>
        /// Set the trigger field in the animator, in case some heroes need a custom logic
        /// </summary>
        protected virtual void SetBombUsedTrigger()
        {
            DefaultsHero.SetBombUsedTrigger(this);
        }

        /// <summary>
        /// Set the bool field in the animator, in case some heroes need a custom logic
        /// </summary>
        protected virtual void SetIsStunned(bool isStunned)
        {
            DefaultsHero.SetIsStunned(this, isStunned);
        }

        private void Hero_onMoveSpeedChanged(Assets._Controllable.BasicEntity.IMoverControllable arg1, float oldValue, float newValue)
        {
            SetMoveSpeed(newValue);
        }

        /// <summary>
        /// With no argument it reads Hero.MoveSpeed; the change handler passes the new value
        /// directly. Nothing is set while animator is null.
        /// </summary>
        private void SetMoveSpeed(float? newValue = null)
        {
            if (animator != null)
                animator.SetFloat("MoveSpeed", newValue ?? Hero.MoveSpeed);
        }

        private void Hero_onFlyStart(Assets._Controllable.BasicEntity.IMoverControllable sender, float overgroundOffset, float time)
        {
            if (animator != null)
                animator.SetBool("IsAirborne", true);
            StartCoroutine(CheckIsAirborneForEnd());
        }

        /// <summary>
        /// Waits at least one frame, then polls once per frame while the hero is flying and
        /// TimeToStopFly is not -1; when either stops holding, IsAirborne is cleared. Hero_onFlyEnd
        /// also clears it, so the bool can be set false twice.
        /// </summary>
        private IEnumerator CheckIsAirborneForEnd()
        {
            do yield return null;
            while (Hero.IsFlying && Hero.TimeToStopFly != -1f);
            animator.SetBool("IsAirborne", false);
        }

        private void Hero_onFlyEnd(Assets._Controllable.BasicEntity.IMoverControllable obj)
        {
            animator.SetBool("IsAirborne", false);
        }
    }
}
