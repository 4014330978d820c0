/*
 * Sets up the controller for a base: Initialize looks up the entity's base component, gives it a
 * network sender when NetworkManager reports multiplayer, and only then runs the inherited
 * initialization.
 */
using UnityEngine;

using Assets._Controllable.BasicEntity;

namespace Assets._AI.Controller.Base
{
    public class BaseMasterController : EntityMasterController
    {
        #region Inherited members

        /// <summary>
        /// Returns null until Initialize has assigned Base.
        /// </summary>
        public override IEntityControllable Entity
        {
            get
            {
                return Base;
            }
        }

        #endregion

        #region Properties
        protected Assets._Controllable.Base.Base Base { get; set; }
        #endregion

        #region Methods

        public override void Initialize()
        {
            // general
            Base = GetEntityComponent<Assets._Controllable.Base.Base>();

            if (NetworkManager.instance.isMultiplayer)
            {
                Base.Sender = new Assets._Network.Sender.BasicEntity.EntitySender(Base);
            }

            base.Initialize();
        }
        #endregion
    }
}
