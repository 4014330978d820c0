/*
 * Contract for driving a unit's Unity Animator: plain, instant and temporary state changes, speed,
 * slot, weapon trails, and reactions when an entity's visibility changes. Callers can read back
 * the final state and whether a temporary state is active.
 */
using UnityEngine;
using Assets._Controller.Dispatcher;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Minion;
using Assets._Maps;
using Assets._Network;

namespace Assets._Animations
{
    public interface IAnimationController
    {
        void AddTrail(WeaponTrail trail);

        Animator Animator { get; }
       
        void Awake();

        int CurrentFinalState { get; }

        bool IsTemporaryState { get; }

        void OnUnitVisiblityChange(IEntityControllable entity, bool isVisible);
        
        void SetInstantState(int state, float speed, float normalizedTime = 0);
        void SetSlot(int slot);

        void SetSpeed(float speed);

        /// <summary>
        /// Optional arguments are taken from this declaration when the call goes through the
        /// interface, whatever defaults an implementing class declares.
        /// </summary>
        void SetState(int state, float speed, int specialId = -1, int stance = 0, AnimStateBoosts animStateBoost = AnimStateBoosts.None);

        void SetTemporaryState(int state, float speed, float time);

        float AttackShuffleFloat { get; set; }
    }
}
