/*
 * Shows a spinning stack of copied views above a target, one copy fewer than the target's stack
 * count. Update turns the effect each frame and can copy the target's rotation onto every view.
 * Every refreshInterval seconds it trims or adds copies to match GetStackCountForTarget, and
 * destroys itself when the count is zero. SetTarget must run first: it parents the effect to the
 * target and, if a child animation controller exists, subscribes OnStateChange so child animations
 * follow the target's state. OnDestroy removes that subscription.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets._Animations;

/// <summary>
/// Для эффектов превращений с размножением.
/// </summary>
public class StackEffectProcedural : StackEffect {
	public float yOffset = 0.2f;
	public float rotSpeed = 20;
	public Transform stackViewToCopy;
	public Vector3[] stackOffsetsFromParent;
	public float stackOffset = 0.01f;
	public float[] stackAngles = new float[] { 180, 90, -90, 0 };
	public bool rotateStackAsTarget = false;

	private List<Transform> stackCopies;
	private IAnimationController animController;

	void Start() {
		stackCopies = new List<Transform>();
		// Restores the default angles when the serialized array is null or empty, because the copy
		// placement below indexes it modulo its Length, which would fail on zero.
		if (stackAngles == null || stackAngles.Length == 0) {
			stackAngles = new float[] { 180, 90, -90, 0 };
		}
	}

	void Update() {
		trans.Rotate(0, rotSpeed*Time.deltaTime, 0);

		//синхронизация поворота
		if (rotateStackAsTarget) {
			foreach (var stackCopy in stackCopies) {
				stackCopy.rotation = target.Rotation;
			}
			stackViewToCopy.rotation = target.Rotation;
		}

		//обновление копий
		if (lastRefresh + refreshInterval < Time.time) {

			//получим количество юнитов в стековом наборе цели
			var stackCount = GetStackCountForTarget();
			// An empty stack removes the whole effect at once, and the return stops the loop from
			// touching copies that are being destroyed.
			if (stackCount == 0) {
				DestroyImmediate(gameObject);
				return;
			}

			//удалим лишние копии, начиная с конца
			if (stackCopies.Count > stackCount - 1) {				
				// Removes the surplus over stackCount - 1 from the end; for example, 5 copies with
				// stackCount 3 gives count 3, leaving 2 copies.
				for (int i = 0, count = stackCopies.Count - stackCount + 1; i < count; i++) {
					Destroy(stackCopies[stackCopies.Count - 1].gameObject);
					stackCopies.RemoveAt(stackCopies.Count - 1);
				}
			}

			//добавляем недостающие копии в конец
			if (stackCopies.Count < stackCount - 1) {
				for (var i = stackCopies.Count; i < stackCount - 1; i++) {
					var copy = (Transform) Instantiate(stackViewToCopy);
					// Each new copy sits one stackOffset higher than the last; copy index 2 with
					// the default 0.01 is placed 0.03 above the effect.
					var offset = trans.position + new Vector3(0, stackOffset*(stackCopies.Count + 1), 0);
					if (stackOffsetsFromParent != null && stackOffsetsFromParent.Length > 0) {
					    offset += stackOffsetsFromParent[stackCopies.Count % stackOffsetsFromParent.Length];
					}
					copy.position = offset;
					// Angles cycle by copy index; with the defaults, copies 0 to 4 get 180, 90,
					// -90, 0 and 180 degrees, each added to the source view's yaw.
					copy.localRotation = Quaternion.Euler(0, stackAngles[stackCopies.Count % stackAngles.Length] + stackViewToCopy.eulerAngles.y, 0);
					// Parenting comes after the world position and rotation are set, so the copy
					// keeps them and then turns with the spinning parent.
					copy.parent = trans;
					stackCopies.Add(copy);
				}
			}

			lastRefresh = Time.time;
		}
	}

	public override void SetTarget(Assets._Controllable.BasicEntity.IEntityControllable target, string effectName) {
		base.SetTarget(target, effectName);
		if (target.LocalEntity.MainRendererComponent != null && target.LocalEntity.MainRendererComponent.stackPlace != null) {
			// The renderer's stackPlace is preferred as the parent; otherwise the target's own
			// transform is used.
			transform.parent = target.LocalEntity.MainRendererComponent.stackPlace;
		} else {
			transform.parent = target.Trans;
		}
		animController = gameObject.GetComponentInChildren<AbstractAnimationController>();
		// OnStateChange is subscribed only when a child controller exists at this moment.
		if (animController != null) {
			target.LocalEntity.onStateChanged += OnStateChange;
		}
		// Set after reparenting, so yOffset is measured from the new parent.
		transform.localPosition = new Vector3(0, yOffset, 0);
	}

	void OnDestroy() {
		if (target != null) {
			target.LocalEntity.onStateChanged -= OnStateChange;
		}
	}

	private void OnStateChange(Assets._Controllable.BasicEntity.EntityState before, Assets._Controllable.BasicEntity.EntityState after, Assets._Controllable.BasicEntity.IEntityControllable e) {
        // Every controller is fetched on each state change; this local hides the animController
        // field.
        IAnimationController[] animControllers = gameObject.GetComponentsInChildren<AbstractAnimationController>();
        if (animControllers != null)
        {
            foreach (var animController in animControllers)
            {
                float speed;
                if (after == Assets._Controllable.BasicEntity.EntityState.Attack)
                {
                    speed = ((Assets._Controllable.BasicEntity.IAttackerControllable)e).AttackSpeed;
                }
                else if (after == Assets._Controllable.BasicEntity.EntityState.Run)
                {
                    // Run speed is MoveSpeed for movers and 1 for all others; Attack uses
                    // AttackSpeed, and any other state uses 1.
                    speed = e.IsMover ? ((Assets._Controllable.BasicEntity.IMoverControllable)e).MoveSpeed : 1;
                }
                else
                {
                    speed = 1;
                }
                animController.SetState((byte)after, speed, 0, 0, AnimStateBoosts.None);
            }
        }
	}
}
