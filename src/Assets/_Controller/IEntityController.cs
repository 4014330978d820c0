/*
 * Abstract base for a component that drives one entity: subclasses supply the handling of hits,
 * support, boosts, death and movement, while the base manages the subscription of
 * HandleEntityDeath to the EntityManager's death notification. Initialize subscribes, marks the
 * controller initialized and then calls Entity.PostInitialize. After that, OnEnable re-adds the
 * subscription and OnDisable drops it, and OnDestroy drops it whenever a manager instance exists.
 * GetEntityComponent searches this object first, then its parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;

namespace Assets._Controller
{
    public abstract class IEntityController : MonoBehaviour
    {
        /// <summary>
        /// Stays false until Initialize runs, so OnEnable and OnDisable leave the death
        /// subscription alone before setup.
        /// </summary>
        protected bool isInitialized;
        public abstract event OnEntityBoostRecieve onBoostRecieve;
        public abstract event OnEntityBoostRecieve onBoostRemove;
        public abstract event OnHandleHit onHandleHit;
        public abstract event OnHandleSupport onHandleSupport;
        public abstract event OnHandleKill onHandleKill;
        public abstract event OnControllerCommand onCommandEvent;

        public abstract void OnCommandEvent();
        public abstract void HandleHit(float dmg, IAttackerControllable attacker, Skill skill, bool forceDmg = false);
        public abstract void HandleSupport(float heal, IAttackerControllable supporter, Skill skill);
        public abstract void HandleEntityBoosts(List<EntityBoost> boosts);
        public abstract void HandleEntityBoost(EntityBoost boost);
        public abstract void HandleRemoveEntityBoost(EntityBoost boost);
        public abstract void HandleRemoveEntityBoosts(List<EntityBoost> boosts);
        public abstract void HandleEntityDeath(IEntityControllable victim, IAttackerControllable attacker, IEnumerable<HitInfo> assisters);        
        public abstract void Respawn(Vector3 pos);        
        public abstract void SetLostEntityLife(float val);

        public abstract bool IsEntityMaster { get; }
        public abstract IEntityControllable Entity { get; }

        public abstract void SlideToPosition(Vector3 pos, float slideTime = 0.5f);        
        public abstract void BindToPos(Vector3 pos, float range, float slideSpeed, float time);        
        public abstract void FlyOverGround(float yOffset, float time);        
        public abstract void AddDamageRedirection(DamageRedirectInfo info);
        public abstract void RemoveDamageRedirection(IEntityControllable target);

        public abstract void UpdateInactive();
        public abstract void UpdateController();


        /// <summary>
        /// Initialization, called after entity is created
        /// </summary>
        public virtual void Initialize()
        {            
            // Removing before adding keeps exactly one subscription if Initialize runs again or
            // OnEnable already subscribed; removing a delegate that is not attached does nothing.
            Singleton<EntityManager>.instance.NotifyAboutDeathCallback -= HandleEntityDeath;
            Singleton<EntityManager>.instance.NotifyAboutDeathCallback += HandleEntityDeath;
            
            isInitialized = true;
            // Entity is dereferenced here, so the subclass must return a non-null entity by the
            // time Initialize is called, or this throws a NullReferenceException.
            Entity.PostInitialize();
        }        

        void OnDestroy()
        {
            // Skips unsubscribing when no manager instance exists, avoiding a null dereference.
            if (Singleton<EntityManager>.instance != null)
            {
                Singleton<EntityManager>.instance.NotifyAboutDeathCallback -= HandleEntityDeath;
            }
        }
        public T GetEntityComponent<T>() where T : Component
        {
            T component = gameObject.GetComponent<T>();
            // The cast makes the comparison use Unity's overloaded equality, so a destroyed
            // component also counts as missing and the parent is searched.
            if ((UnityEngine.Object)component == null && transform.parent != null && transform.parent.gameObject != null)
            {
                component = transform.parent.gameObject.GetComponent<T>();
            }

            return component;
        }

        protected virtual void OnEnable()
        {                              
            // Until Initialize has run, subscribing is left to it; after that, each re-enable
            // restores what OnDisable removed, using the same remove-then-add pattern.
            if(isInitialized)
            {
                Singleton<EntityManager>.instance.NotifyAboutDeathCallback -= HandleEntityDeath;
                Singleton<EntityManager>.instance.NotifyAboutDeathCallback += HandleEntityDeath;            
            }
        }

        public virtual void OnDisable()
        {            
            if(isInitialized && Singleton<EntityManager>.instance != null)
            {
                Singleton<EntityManager>.instance.NotifyAboutDeathCallback -= HandleEntityDeath;
            }
        }

        public virtual void AnswerHelpCall(IEntityControllable attacked){}

        public bool IsLocalInput
        {
            get
            {
                // True only when a local hero exists and its Id matches this controller's entity
                // Id.
                return Singleton<Assets._Manager.PlayerManager>.instance.LocalHero != null && 
                    Singleton<Assets._Manager.PlayerManager>.instance.LocalHero.Id == Entity.Id;
            }
        }
        public bool IsBlocked {get;set;}
        

    }
}
