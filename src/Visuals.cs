/*
 * Adds visuals for particular boosts to an attacker's visuals. It spawns incineration and bleeding
 * effects through EffectManager, and it hides a mover during a world bane. Initialize stores the
 * entity as a Mover before base initialization. The world-bane coroutine hides the mover's
 * renderers, and those of any morph effect. It keeps the animation frozen every 0.1 seconds while
 * the mover stays banished, then restores the renderers and advances the animator so the mover
 * resumes in its current state. Leaving the Dead state also clears the outline on entities that
 * are not selected.
 */
using System.Collections;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class MoverVisual : AttackerVisual
{
	private BoostVisual lastIncinerationVisual;
	private BoostVisual lastBleedingVisual;

	private Mover mover;
	private float nextSlowUpdate;

	public MoverVisual()
	{
	}

	public override EntityVisual Initialize(Entity entity, EntityInitValues initVals)
	{
		this.mover = (Mover) entity;

		base.Initialize(entity, initVals);
		return this;
	}

	protected override void Update()
	{
		base.Update();
	}
        
	protected override void OnBoostRecieve(IEntityControllable sender, EntityBoost boost)
	{
		base.OnBoostRecieve(sender, boost);

		// An incineration effect is spawned only while no earlier one is held.
		if (boost.type == BoostType.Incineration && lastIncinerationVisual == null)
		{
			lastIncinerationVisual = EffectManager.SetIncineration(mover);
		}
		if (boost.type == BoostType.Bleeding)
		{
			// A new bleeding effect is spawned once the previous one has gone back to its pool.
			if (lastBleedingVisual == null || lastBleedingVisual.IsInPool)
			{
				lastBleedingVisual = EffectManager.SetBleeding(mover);
			}
		}
		if (boost.type == BoostType.WorldBane)
		{
			// The coroutine starts only for a positive value while the mover is not yet flagged as
			// banished.
			if (boost.val > 0 && !mover.IsWorldBaned)
			{
				StartCoroutine(BaneFromWorld());
			}
		}
	}

	protected override void OnStateChange(Assets._Controllable.BasicEntity.EntityState before, Assets._Controllable.BasicEntity.EntityState after,
		Assets._Controllable.BasicEntity.IEntityControllable entity)
	{
		base.OnStateChange(before, after, entity);
		if (before == Assets._Controllable.BasicEntity.EntityState.Dead)
		{
			if (SelectionManager.instance.SelectedEntity == null || SelectionManager.instance.SelectedEntity.Id != entity.Id)
			{
				// The property is checked on sharedMaterial, so no material instance is created
				// when the shader has no outline.
				if (entity.MainRenderer.sharedMaterial.HasProperty("_OutlineWidth"))
				{
					entity.MainRenderer.material.SetFloat("_OutlineWidth", 0);
				}
			}
		}
	}

	private IEnumerator BaneFromWorld()
	{
		float startTime = Time.time;
		if (this.mover != null && this.mover.MainRendererComponent != null)
		{
			this.mover.MainRendererComponent.HideAllRenderers();
		}
		if (this.mover.CurrentMorphEffect != null && this.mover.CurrentMorphEffect.MainRendererComponent != null)
		{
			this.mover.CurrentMorphEffect.MainRendererComponent.HideAllRenderers();
		}
		// The loop rechecks every 0.1 seconds, freezing the animator at its current final state,
		// until the bane ends or the mover is gone.
		do
		{
			yield return new WaitForSeconds(0.1f);

			if (this.mover != null && this.mover.MainRendererComponent != null)
			{
				if (this.mover.animationController != null && !this.mover.animationController.IsTemporaryState)
				{
					this.mover.animationController.SetSpeed(0.0f);
					this.mover.animationController.SetInstantState(
						this.mover.animationController.CurrentFinalState,
						1000, 0.9f);
				}
			}
		} while (this.mover != null && this.mover.IsWorldBaned);
		if (this.mover != null && this.mover.MainRendererComponent != null)
		{
			this.mover.MainRendererComponent.ShowAllRenderers();
		}
		if (this.mover.CurrentMorphEffect != null && this.mover.CurrentMorphEffect.MainRendererComponent != null)
		{
			this.mover.CurrentMorphEffect.MainRendererComponent.ShowAllRenderers();
		}
		// The animator is advanced once and then, after the frame ends, reset to a base state and
		// advanced by the time spent banished. Speed and the entity's real state are restored
		// last.
		if (this.mover.animationController != null && !this.mover.animationController.IsTemporaryState)
		{
			this.mover.animationController.Animator.Update(1f);
			yield return new WaitForEndOfFrame();
			this.mover.animationController.SetInstantState(GeneratedAnimationController.CalculateStateSummaryId(0, -1, 0, 0), 1f, 0f);
			this.mover.animationController.Animator.Update(Time.time - startTime);
			this.mover.animationController.SetSpeed(1f);
			this.mover.animationController.SetState((byte) this.mover.State, 1.0f, -1, 0, AnimStateBoosts.None);
		}
	}
}


/// <summary>
/// Serializable so that Unity can store the move speed with the attacker's other init values.
/// </summary>
[System.Serializable]
public class MoveAttackerInitValues : AttackerInitValues
{
	public float moveSpeed;
}
