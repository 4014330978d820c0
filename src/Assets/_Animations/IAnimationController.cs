using UnityEngine;
using Assets._Controller.Dispatcher;
using Assets._Controllable.BasicEntity;
using Assets._Controllable.Minion;
using Assets._Maps;
using Assets._Swarm.Tools;
using Assets._Sync.Master.Logic;
using Assets._Network;
using Assets._Sync.Tools;
using Assets._Tools;
using Assets.Scripts._Core.Common.Serialization;
using Assets._Tools.Sync;
using Assets._Tools.Sync.Builder;
using Assets._Utils;
using Assets._Utils.Areas;
using Assets._Sync.Slave_Network.Logic;

namespace Assets._Animations
{
    /// <summary>
    /// A call made through this interface uses the optional defaults declared here, whatever
    /// defaults an implementation declares.
    /// </summary>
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
        /// Omitted arguments become specialId -1, stance 0 and AnimStateBoosts.None, and these are
        /// fixed into each call site at compile time.
        /// </summary>
        void SetState(int state, float speed, int specialId = -1, int stance = 0, AnimStateBoosts animStateBoost = AnimStateBoosts.None);

        void SetTemporaryState(int state, float speed, float time);

        float AttackShuffleFloat { get; set; }
    }
}
