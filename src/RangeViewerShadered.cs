/*
 * Shader-driven range display for the selected attacker. Init attaches it to the attacker and
 * scales it to rangeScale times AttackRange. About every 0.02 s, Update removes it once the
 * attacker is deselected; otherwise it sets the material's _Progress to 1 while the attacker
 * targets a locally controlled entity, and to 0 in any other case.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using UnityEngine;

public class RangeViewerShadered : MonoBehaviour
{
	public Renderer shaderedRenderer;

	private IAttackerControllable attacker;

	private float lastUpdate;

	private Material mat;

	public float rangeScale = 1;

	public void Init(IAttackerControllable attacker)
	{
		this.attacker = attacker;
		transform.position = attacker.Position;
		transform.parent = attacker.Trans;
		// Uniform scale: range 6 with rangeScale 1 gives a scale of 6 on every axis.
		transform.localScale = new Vector3(rangeScale * attacker.AttackRange, rangeScale * attacker.AttackRange, rangeScale * attacker.AttackRange);
		if (shaderedRenderer)
		{
			// Renderer.material returns this renderer's own material instance, so _Progress
			// changes affect only this viewer.
			mat = shaderedRenderer.material;
		}
		else
		{
			Debug.LogError("Null error in RangeViewerShadered", shaderedRenderer);
			DestroyImmediate(gameObject);
		}
	}

	private void Update()
	{
		if (lastUpdate + 0.02f < Time.time)
		{
			if (SelectionManager.instance.SelectedEntity == null
				|| SelectionManager.instance.SelectedEntity.Id != attacker.Id)
			{
				Destroy(gameObject);
				return;
			}
			float progress = attacker.AttackTarget == null || !attacker.AttackTarget.Controller.IsLocalInput ? 0f : 1f;
			mat.SetFloat("_Progress", progress);
			lastUpdate = Time.time;
		}
	}
}
