/*
 * Defines the base entity. It tags itself as a base on Awake, builds its own visual from a prefab,
 * and selects itself on click when it cannot be targeted. It stays untargetable while every tower
 * listed in previousTower is alive.
 */
using Assets._Controllable.BasicEntity;
using Assets._Visuals;
using System.Linq;
using UnityEngine;

namespace Assets._Controllable.Base
{
    public class Base : Entity, IBaseControllable
    {
        public Transform explosionPrefab;
        private Transform expl;

        public Entity[] previousTower;
        public BaseVisual BaseVisual;

        public Base() : base() { }

        public override void Awake()
        {
            // basic entity awake
            base.Awake();

            // general
            EntityType = EType.Base;
        }

        public override void Initialize(_Controller.IEntityController controller, EntityInitValues initValues, _Client.Team team, int entityId)
        {
            base.Initialize(controller, initValues, team, entityId);

            if(clickableObject)
                clickableObject.onClick += OnClick;
        }

        protected override void InitVisuals(EntityInitValues initValues)
        {
            if (BaseVisual == null)
                return;
            // The prefab is cloned and initialized as a generic visual. The field is then
            // overwritten with the clone, so the base-specific Initialize and later code use the
            // live instance.
            entityVisual = ((EntityVisual)Instantiate(BaseVisual)).Initialize(this, initValues);
            BaseVisual = (BaseVisual)entityVisual;
            BaseVisual.Initialize(this);
        }

        public void OnClick(Vector3 pos)
        {
            if (!IsTargetable)
                SelectionManager.instance.Select(this, false);
        }

        public override bool IsTargetable
        {
            get
            {
                // Example: with two listed towers both alive this is false, and once either dies
                // it is true. An empty list leaves only the inherited check.
                return base.IsTargetable && (previousTower.Length == 0 || previousTower.Any((tower) => !tower.IsAlive));
            }

            set { base.IsTargetable = value; }
        }

    }
}
