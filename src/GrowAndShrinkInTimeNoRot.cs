/*
 * Gives the object a random scale between each axis's min and max, then over lifeTime seconds
 * grows it from zero to that scale, holds it, and shrinks it back to zero. Awake fixes the phase
 * boundaries as fractions of lifeTime, and Update picks the phase each frame from the seconds
 * since Awake.
 */
using UnityEngine;

/// <summary>
/// Scales from zero up to a random target scale, holds it, then shrinks back to zero. Phases use
/// the seconds elapsed since Awake.
/// </summary>
public class GrowAndShrinkInTimeNoRot : MonoBehaviour
{
	public float maxAmountX = 1f;
	public float minAmountX = 1f;
	public float maxAmountY = 1f;
	public float minAmountY = 1f;
	public float maxAmountZ = 1f;
	public float minAmountZ = 1f;
	public float lifeTime = 1f;

	public float growEndMomentInProcents = 0.1f;
	public float shrinkStartMomentInProcents = 0.9f;

	protected float growTime;
	protected float shrinkTime;
	protected Vector3 endScale;
	protected Vector3 startScale;
	private float spawnTime;

	private void Awake()
	{
		startScale = Vector3.zero;
		spawnTime = Time.time;
		transform.localScale = new Vector3(Random.Range(minAmountX, maxAmountX), Random.Range(minAmountY, maxAmountY), Random.Range(minAmountZ, maxAmountZ));
		endScale = transform.localScale;
		
		// With lifeTime 2 and the default fractions, growth ends at 0.2 s and shrinking starts at
		// 1.8 s.
		growTime = lifeTime * growEndMomentInProcents;
		shrinkTime = lifeTime * shrinkStartMomentInProcents;
	}
	
	private void Update()
	{
		float elapsed = Time.time - spawnTime;
		if (elapsed <= growTime)
		{
			transform.localScale = Vector3.Lerp(startScale, endScale, elapsed / growTime);
		}
		else if (elapsed >= shrinkTime)
		{
			// Lerp clamps its fraction, so once elapsed passes lifeTime the scale stays at zero.
			transform.localScale = Vector3.Lerp(endScale, startScale, (elapsed - shrinkTime) / (lifeTime - shrinkTime));
		}
		else
		{
			transform.localScale = endScale;
		}
	}
}
