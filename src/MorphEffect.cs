/*
 * Temporarily swaps an entity's look for a morph model, and SetMorphTarget must run before the
 * first Update. SetMorphTarget spawns the morph prefab as a child of the target, shrinks the
 * target's own renderer to 1% scale, hides its other important renderers and sets the unmorph
 * time. If the model has an animation controller, it also forwards the target's state changes to
 * it. Update calls UnMorph once that time passes. OnDestroy restores the target's renderers while
 * the target still reports a current morph, then destroys the model.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;
using Assets._Animations;

public class MorphEffect : MonoBehaviour 
{
    private float timeToUnmorph;
    private Transform morphObject;
    private Assets._Controllable.BasicEntity.Entity target;
    private IAnimationController animController;
    private MainRenderer mainRendererComponent;

    public Transform MorphObject {
        get { return morphObject; }
    }

    public MainRenderer MainRendererComponent {
        get { return mainRendererComponent; }
    }

    void Update()
    {
        // Keeps calling UnMorph every frame after the deadline for as long as this component
        // exists.
        if (Time.time > timeToUnmorph)
            target.UnMorph();
    }


    void OnDestroy() 
    {
        if (target == null)
            return;

        // Uses the same condition as the subscription in SetMorphTarget, so only a handler that
        // was added gets removed.
        if (animController != null)
            target.onStateChanged -= OnStateChange;

        if (target.CurrentMorphEffect != null) {
            if (target.MainRendererComponent != null) {
                target.MainRendererComponent.transform.localScale = Vector3.one;

                var morphMR = target.MainRendererComponent;
                if (morphMR.otherImportant != null)
                    foreach (var or in morphMR.otherImportant)
                        if (or != null)
                            or.gameObject.SetActive(true);
            }
            else
                target.MainRenderer.transform.localScale = Vector3.one;
        }

        // DestroyImmediate removes the model at once instead of at the end of the frame.
        if (morphObject != null)
            DestroyImmediate(morphObject.gameObject);
    }


    public void SetMultiplyColor(Color c) 
    {
        if (mainRendererComponent == null || mainRendererComponent.mainRenderer == null)
            return;

        // Writes to the shared material, so every renderer using that material takes the colour.
        mainRendererComponent.mainRenderer.sharedMaterial.SetColor("_MultiplyColor", c);
        if (mainRendererComponent.otherImportant != null)
            foreach (var otherRenderer in mainRendererComponent.otherImportant)
                if (otherRenderer != null && otherRenderer.sharedMaterial != null)
                    otherRenderer.sharedMaterial.SetColor("_MultiplyColor", c);
    }

    public void SetMorphTarget(Assets._Controllable.BasicEntity.Entity target, Transform morphPrefab, float expectedMorhTime)
    {
        this.target = target;
        morphObject = (Transform) Object.Instantiate(morphPrefab, target.Position, target.Trans.rotation);
        
        // Parenting with zeroed local position and rotation makes the model follow the target.
        morphObject.parent = target.Trans;
        morphObject.localPosition = Vector3.zero;
        morphObject.localRotation = Quaternion.identity;
        
        animController = morphObject.GetComponentInChildren<Assets._Animations.AbstractAnimationController>();
        if (animController != null) {
            target.onStateChanged += OnStateChange;
        }

        mainRendererComponent = morphObject.GetComponentInChildren<MainRenderer>();

        timeToUnmorph = Time.time + expectedMorhTime;

        if (target.MainRendererComponent != null) {
            target.MainRendererComponent.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

            var targetMR = target.MainRendererComponent;
            if (targetMR.otherImportant != null)
                foreach (var otherRenderer in targetMR.otherImportant)
                    otherRenderer.gameObject.SetActive(false);
        }
        else
            target.MainRenderer.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    }

    void OnStateChange(EntityState before, EntityState after, IEntityControllable e) {
        if (animController != null && e != null) {
            float animSpeed;
            switch (after) {
                case EntityState.Attack:
                    // An AttackInterval of 0.5 gives 2x speed, while an interval of 2 gives 0.5
                    // and is raised to 1, so attacks never animate slower than normal.
                    animSpeed = 1/(((IAttackerControllable) e).AttackInterval);
                    if (animSpeed < 1)
                        animSpeed = 1;
                    break;
                case EntityState.Run:
                    // Uses current over base move speed, so 6 / 4 plays the run at 1.5x.
                    if (e.IsMover)
                        animSpeed = ((IMoverControllable) e).MoveSpeed/((IMoverControllable) e).MoveSpeedBaseValue;
                    else
                        animSpeed = 1;
                    break;
                default:
                    animSpeed = 1;
                    break;
            }
            // A mover's cast passes the last cast skill's MyId as the animation ID; with no
            // recorded skill it uses ID 0 and logs a warning.
            if (after == EntityState.Cast && target.IsMover) {
                var targetMover = (Mover) target;

                //prevent calling run after stuned/snared
                if (after == EntityState.Run) {
                    if (targetMover.IsSnared || targetMover.IsStunned)
                        after = EntityState.Stay;
                }

                if (targetMover.LastCastedSkill == null) {
                    animController.SetState((byte) after, animSpeed, 0, 0, AnimStateBoosts.None);
                    Debug.LogWarning("Null last casted skill");
                } else {
                    int animationID = targetMover.LastCastedSkill.MyId;
                    animController.SetState((byte) after, animSpeed, animationID, 0, AnimStateBoosts.None);
                }
            } else {
                animController.SetState((byte) after, animSpeed, 0, 0, AnimStateBoosts.None);
            }
        }
    }

    public void UpdateAnimation(EntityState before, EntityState after) {
        // Replays a state change on the morph's controller with the morph target as the entity.
        OnStateChange(before, after, target);
    }

}
