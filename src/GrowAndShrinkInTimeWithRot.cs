/*
 * Picks a random scale and a random Y twist in Start, stores them as targets, then sets scale and
 * rotation to zero before the first frame. Update grows scale and twist together over the first
 * part of lifeTime, holds both, and unwinds both to zero over the last part.
 */
using UnityEngine;

public class GrowAndShrinkInTimeWithRot : MonoBehaviour
{
	public float maxAmountX = 1f;
	public float minAmountX = 1f;
	public float maxAmountY = 1f;
	public float minAmountY = 1f;
	public float maxAmountZ = 1f;
	public float minAmountZ = 1f;
	public float minTwist;
	public float maxTwist;
	public float lifeTime = 1f;
	
	public float growEndMomentInProcents = 0.1f;
	public float shrinkStartMomentInProcents = 0.9f;
	
	protected float growTime;
	protected float shrinkTime;
	protected Vector3 endScale;
	protected Vector3 startScale;
	protected Vector3 endRot;
	protected Vector3 startRot;
	private float startTime;
	
	private void Start()
	{
		startTime = Time.time;
		startScale = Vector3.zero;
		startRot = Vector3.zero;
		transform.localScale = new Vector3(Random.Range(minAmountX, maxAmountX), Random.Range(minAmountY, maxAmountY), Random.Range(minAmountZ, maxAmountZ));
		transform.localEulerAngles = new Vector3(0, Random.Range(minTwist, maxTwist), 0);
		endScale = transform.localScale;
		// The random values are applied only so they can be read back as targets. Reading
		// localEulerAngles back normalises the angle, so a twist of -30 is stored as 330 and the
		// grow phase turns through 330 degrees.
		endRot = transform.localEulerAngles;
		
		transform.localScale = Vector3.zero;
		transform.localEulerAngles = Vector3.zero;
		
		growTime = lifeTime * growEndMomentInProcents;
		shrinkTime = lifeTime * shrinkStartMomentInProcents;
	}
	
	private void Update()
	{
		float elapsed = Time.time - startTime;
		if (elapsed <= growTime)
		{
			transform.localScale = Vector3.Lerp(startScale, endScale, elapsed / growTime);
			// Euler angles are lerped per component, so a 270 degree twist sits at 135 degrees
			// halfway through growth.
			transform.localEulerAngles = Vector3.Lerp(startRot, endRot, elapsed / growTime);
		}
		else if (elapsed >= shrinkTime)
		{
			transform.localScale = Vector3.Lerp(endScale, startScale, (elapsed - shrinkTime) / (lifeTime - shrinkTime));
			transform.localEulerAngles = Vector3.Lerp(endRot, startRot, (elapsed - shrinkTime) / (lifeTime - shrinkTime));
		}
		else
		{
			transform.localScale = endScale;
			transform.localEulerAngles = endRot;
		}
	}
}
