/*
 * Caches the object's BoxCollider and throws when the object has none. Init can be called before
 * Awake; the isInited flag keeps Awake from running it a second time.
 */
using System;
using UnityEngine;

public class GUIListItem : MonoBehaviour
{
	private BoxCollider boxCollider;

	public BoxCollider BoxCollider
	{
		get { return boxCollider; }
		set { boxCollider = value; }
	}

	private bool isInited;

	public void Awake()
	{
		if(!isInited)	Init();
	}

	public void Init()
	{
		boxCollider = this.GetComponent<BoxCollider>();

		if (boxCollider == null)
		{
			throw new Exception("No box collider in Game Object");
		}

		isInited = true;
	}
}
