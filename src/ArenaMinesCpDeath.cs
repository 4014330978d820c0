/*
 * Plays the destruction of a capture point. StartDestruction sets the animator's destroyStart
 * flag, moves toLeave under the shared effect root and starts a coroutine. After explosionPlayTime
 * seconds, that coroutine spawns the explosion prefab for the capture side at mainTrans's position
 * and then deactivates mainTrans.
 */
using UnityEngine;
using System.Collections;
using Assets.game;
using Assets._Manager;
using Assets._Controllable.BasicEntity;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controller;

public class ArenaMinesCpDeath : MonoBehaviour
{
	public Animator animator;

	public Transform toLeave;
	public Transform mainTrans;

	public enum CaptureType
	{
		None,
		Enemy,
		Ally
	}

	public Transform explosionForRed, explosionForBlue, explosionForNone;

	public float explosionPlayTime = 1f;

	public void StartDestruction(CaptureType capType)
	{
		animator.SetBool("destroyStart", true);
		// toLeave is reparented before mainTrans is switched off, so it is not hidden along with
		// mainTrans if it sat under it.
		toLeave.parent = EffectManager.Transform;
		StartCoroutine(PlayExplosion(capType));
	}
	IEnumerator PlayExplosion(CaptureType capType)
	{
		yield return new WaitForSeconds(explosionPlayTime);
		Transform transToInstantiate = null;
		if (capType == CaptureType.None)
		{
			transToInstantiate = explosionForNone;
		}
		else if (capType == CaptureType.Enemy)
		{
			transToInstantiate = explosionForRed;
		}
		else
		{
			transToInstantiate = explosionForBlue;
		}
		EffectManager.CreateFxEffect<Transform>(transToInstantiate, EffectManager.Transform, mainTrans.position, Quaternion.identity);
		mainTrans.gameObject.SetActive(false);
	}
}
