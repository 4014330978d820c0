/*
 * On each enable, waits until the end of the frame, then calls SetPosition with this object's
 * position and range.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class TerrainExplosionDrawerAutoSet : TerrainExplosionDrawer
{
	public float range;
	private void OnEnable()
	{
		StartCoroutine(AutoSetpPosition());
	}

	private IEnumerator AutoSetpPosition()
	{
		yield return new WaitForEndOfFrame();
		SetPosition(transform.position, range);
	}
}
