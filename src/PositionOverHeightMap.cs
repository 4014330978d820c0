/*
 * Keeps the object forcedYOverHeightMap above the height HeightMap gives for its position,
 * snapping when enabled in play mode and again every Update.
 */
using UnityEngine;
using System;

public class PositionOverHeightMap : MonoBehaviour 
{
	public Single forcedYOverHeightMap;
	private Transform trans;
	
	void Awake()
	{
		// Cached in Awake, which runs before OnEnable and Update read it.
		trans = transform;
	}
	
	void OnEnable() 
	{
		if(Application.isPlaying)
		{
			Vector3 newPos = HeightMap.CalcPositionWithHeight(trans.position);
			newPos.y += forcedYOverHeightMap;
			trans.position = newPos;
		}
	}
	
	void Update() 
	{
		Vector3 newPos = HeightMap.CalcPositionWithHeight(trans.position);
		newPos.y += forcedYOverHeightMap;
		trans.position = newPos;
	}
}
