/*
 * A tower entity built on Attacker. Initialize strips nulls from the chain of previous towers and,
 * when LoadSkinsFromBundle is set, asks DataLoader for a live skin and a destroyed skin through
 * callbacks. The live callback swaps the placeholder "Skin" child for the loaded model and rewires
 * animation and clicks. Switching to the destroyed form needs both the Dead state and a destroyed
 * prefab, so it is tried on death and again when the destroyed model arrives, whichever comes
 * second. A tower can only be targeted once it has no predecessors or one of them is dead.
 */
namespace Assets._Controllable.Tower
{
    using System.Linq;
    using Assets._Animations;
    using Assets._Client;
    using Assets._Controller;
    using Assets._Controllable.BasicEntity;
    using UnityEngine;

    public class Tower : Attacker, ITowerChainable, ITowerControllable, ITestable
    {
        public bool LoadSkinsFromBundle = true;
        public Transform destructedPrefab;
        public Transform explosionPrefab;
        public Transform burningPrefab;
        /// <summary>
        /// Predecessors in the chain. IsTargetable reads their states.
        /// </summary>
        public Tower[] previousTower;

        public int towerInitId;

        /// <summary>
        /// Non-null once the fire effect exists, which stops UpdateEntity from spawning it again.
        /// </summary>
        private Transform burningObject;

        protected TowerVisual towerVisual;

        public Entity[] PreviousTower
        {
            get { return previousTower; }
        }

        public override void Awake()
        {
            base.Awake();

            EntityType = EType.Tower;
        }

        public override void Initialize(IEntityController controller, EntityInitValues initValues, Team team,
            int entityId)
        {
            base.Initialize(controller, initValues, team, entityId);

            // The filtered array is assigned back, so IsTargetable iterates only the entries that
            // remain.
            previousTower = previousTower.RemoveNulls();

            if (LoadSkinsFromBundle)
            {
                // Both bundle names come from the same dataPackage. The destroyed one just adds
                // the "Destroyed" suffix.
                Singleton<DataLoader>.instance.LoadSkinFromBundle("Skin" + initValues.dataPackage, OnModelLoaded);
                Singleton<DataLoader>.instance.LoadSkinFromBundle("Skin" + initValues.dataPackage + "Destroyed",
                    OnModelDestroyedLoad);
            }
        }

        protected override void InitVisuals(EntityInitValues initVals)
        {
            // One TowerVisual component fills the entity, tower and attacker visual roles. The
            // casts rely on Initialize returning that same component.
            entityVisual = this.AddComponentIfMissing<TowerVisual>().Initialize(this, initVals);
            towerVisual = (TowerVisual) entityVisual;
            attackerVisual = (AttackerVisual) entityVisual;
        }

        private void OnModelLoaded(GameObject model, GameObject weapon, object data)
        {
            // Requires a child named "Skin". It is destroyed so the loaded model replaces it, not
            // sits beside it.
            Transform skinChild = transform.FindChild("Skin");

            Transform meshTransform = model.transform;
            Object.Destroy(skinChild.gameObject);
            meshTransform.parent = transform;
            meshTransform.localPosition = Vector3.zero;
            // Zeroing local position and rotation aligns the model with the tower's own transform.
            meshTransform.localRotation = Quaternion.Euler(Vector3.zero);

            animationController = meshTransform.GetComponent<AbstractAnimationController>();

            clickableObject = meshTransform.GetComponentInChildren<ClickableObject>();
            if (clickableObject)
            {
                clickableObject.onClick = ReactOnClick;
            }

            UpdateRendering();
        }

        private void OnModelDestroyedLoad(GameObject model, GameObject weapon, object data)
        {
            if (model != null)
            {
                destructedPrefab = model.transform;
            }
            else
            {
                Debug.LogError("Null model transform");
            }
            // If the tower died before this model arrived, the earlier ChangeToDestroyedForm
            // returned early. This catches it up.
            if (state == EntityState.Dead)
            {
                ChangeToDestroyedForm();
            }
        }

        protected override void OnStateChange(EntityState before, EntityState after)
        {
            base.OnStateChange(before, after);

            if (after == EntityState.Dead)
            {
                ChangeToDestroyedForm();
            }
        }

        private void ChangeToDestroyedForm()
        {
            // Without a destroyed prefab, the live renderer stays on rather than leaving an empty
            // spot.
            if (destructedPrefab == null)
            {
                return;
            }
            Instantiate(explosionPrefab, Position, Rotation);
            Instantiate(destructedPrefab, Position, Rotation);

            MainRenderer.enabled = false;
        }

        public override void UpdateEntity(bool updateState)
        {
            base.UpdateEntity(updateState);

            // For example, 40 of 100 life gives 0.4, which spawns the fire once. It is parented to
            // trans, so it follows the tower.
            if (Life / MaxLife < 0.5f && burningObject == null)
            {
                burningObject = (Transform)Instantiate(burningPrefab, Position + ShootOffset, Quaternion.identity);
                burningObject.parent = trans;
            }
        }

        public override bool IsTargetable {
            get
            {
                // Example: with two predecessors, one dead, the tower is targetable if the base
                // allows it. With all predecessors alive it is not.
                return base.IsTargetable && (previousTower.Length == 0 ||
                        previousTower.Any(tower => tower.State == EntityState.Dead));
            }
            set { base.IsTargetable = value; }
        }

        /// <summary>
        /// Left empty, so towers never run the base call-for-help behaviour.
        /// </summary>
        protected override void CallForHelp()
        {
        }

        public void TestMe()
        {
            // Nulls are removed in Initialize, so this only finds them before initialization.
            foreach (Tower t in previousTower)
            {
                if (t == null)
                {
                    Debug.LogError("Null tower in Tower.previousTower ", this.gameObject);
                }
            }
        }
    }
}
