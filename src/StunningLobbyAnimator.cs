/*
 * Sets the Animator bool IsStunned when the CharacterCamera object is turned quickly. Update
 * smooths the camera's per-frame rotation angle into lerpedMomentum and stuns above
 * minMomentumToStun. The stun is released stunTime seconds after the last frame above that
 * threshold.
 */
using Assets._Controllable.BasicEntity;
using System;
using UnityEngine;

public class StunningLobbyAnimator : MonoBehaviour
{
	private Transform cameraTransform;
	private Animator animator;
	private Quaternion lastRot;

	public float lerpValue = 0.4f;
	public float lerpedMomentum = 0f;

	public float minMomentumToStun = 12f;
	private bool isStunned;
	public float stunTime = 3f;
	private float lastHighMomentumTime;

	void Start()
	{
		try
		{
			cameraTransform = GameObject.Find("CharacterCamera").transform;
			animator = GetComponent<Animator>();
			lastRot = cameraTransform.rotation;
		}
		catch (Exception e)
		{
			Debug.LogError(e, this);
			enabled = false;
		}

	}

	void Update()
	{
		var angleTurned = Mathf.Abs(Quaternion.Angle(cameraTransform.rotation, lastRot));
		// The blend factor scales with frame time: at 60 fps t is about 0.4/60, so momentum moves
		// less than 1% toward each new frame's angle.
		lerpedMomentum = Mathf.LerpAngle(lerpedMomentum, angleTurned, lerpValue * Time.deltaTime);

		lastRot = cameraTransform.rotation;

		if (lerpedMomentum > minMomentumToStun)
		{
			lastHighMomentumTime = Time.time;
			isStunned = true;
			animator.SetBool("IsStunned", true);
		}
		else if (isStunned && Time.time > lastHighMomentumTime + stunTime)
		{
			isStunned = false;
			animator.SetBool("IsStunned", false);
		}
	}
}
