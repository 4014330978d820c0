/*
 * Guides the local hero to a target transform. It enables the optional restricted area and spawns
 * a path viewer running from the hero to the target. A coroutine keeps the message up until the
 * hero is close enough. It then optionally issues a final move order, destroys the viewer,
 * disables the area and completes.
 */
using UnityEngine;
using System.Collections;
using Assets._Manager;
using Assets._Client;
using Assets._Network;

public class GotoTutQuest : Quest
{
	public Transform target;
	public PathViewer pathViewerPrefab;
	public RestrictedArea restricedArea;

	/// <summary>
	/// Compared with a squared distance, so the default 3 means a radius of about 1.73 units.
	/// </summary>
	public float activeSqrRange = 3f;

	public bool forceMoveTo = true;
	[Multiline]
	public string message;

	PathViewer pathViewer;

	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.GotoTut;
		}
	}

	protected override void OnStartQuest ()
	{
		if (restricedArea)
			restricedArea.enabled = true;
		StartCoroutine(StartCapture());
	}

	IEnumerator StartCapture()
	{
		pathViewer = (PathViewer) Instantiate(pathViewerPrefab);

		pathViewer.waypoints.Add(PlayerManager.instance.LocalHero.Position);
		pathViewer.waypoints.Add(target.position);
		pathViewer.Reset();

		while((PlayerManager.instance.LocalHero.Position - target.position).sqrMagnitude > activeSqrRange)
		{
			// The message lasts 0.5 s but is re-shown every 0.1 s, so it stays visible until the
			// hero arrives.
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(0.5f,message);
			yield return new WaitForSeconds(0.1f);

			// Only the start waypoint follows the hero; the target end stays fixed.
			pathViewer.waypoints[0] = PlayerManager.instance.LocalHero.Position;
		}

		if(forceMoveTo)
			PlayerManager.InputDispatcher.MoveToPositionOnMap((Vector3) target.position);

		Destroy(pathViewer.gameObject);
		if (restricedArea)
			restricedArea.enabled = false;

		CompleteQuest();
	}
	#endregion
}
