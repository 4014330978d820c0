/*
 * Keeps a list of UI items of type T under an owner transform, reusing removed items from a stack
 * before instantiating new ones. After each add or remove, items are snapped by list index onto
 * the transforms in itemsPosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GUIList<T>
	where T : MonoBehaviour
{
	public Transform startPointTransform;
	public List<T> itemsList = new List<T>();
	public List<Transform> itemsPosition;

	private Stack<T> poolItems = new Stack<T>();

	/// <summary>
	/// The parameter is already a Transform; its transform is itself, so new items are parented
	/// directly under it.
	/// </summary>
	public GUIList(Transform ownerScript)
	{
		startPointTransform = ownerScript.transform;
	}

	public T CreateItem(GameObject prefab)
	{
		T item;

		// Pooled items are reused as they are: they are not re-parented or reactivated here, and
		// only fresh instances get parented to the start point.
		if(poolItems.Count > 0)
		{
			item = poolItems.Pop();
		}
		else
		{
			var gameObject = (GameObject) UnityEngine.Object.Instantiate(prefab);
			gameObject.transform.parent = startPointTransform;

			item = gameObject.GetComponent<T>();
		}

		// Fresh instances whose prefab has no T component throw here and are not added to the
		// list.
		if(item == null)
		{
			throw new Exception("No GUIListItem component!");
		}

		itemsList.Add(item);
		RefreshItemsPosition();

		return item;
	}

	public void RefreshItemsPosition()
	{
		if (itemsPosition != null)
		{
			for (int i = 0; i < itemsList.Count; i++)
			{
				// Items beyond the number of anchor transforms keep their current position. When
				// itemsPosition is null, nothing moves.
				if (i >= itemsPosition.Count)
				{
					break;
				}
				itemsList[i].transform.position = itemsPosition[i].transform.position;
			}
		}
	}

	public void RemoveItem(T item)
	{
		itemsList.Remove(item);
		RefreshItemsPosition();

		poolItems.Push(item);
	}

	public T GetItem(Func<T, bool> func)
	{
		return itemsList.FirstOrDefault(func);
	}
}
