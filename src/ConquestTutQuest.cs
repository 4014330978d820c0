/*
 * Tutorial step that orders the local hero to a conquest point, pans the camera there, disables
 * player input and shows the message for the point's capture time. It then waits for capture
 * events, and when the local hero's team becomes the last capturing team it restores input and the
 * normal camera and completes.
 */
using UnityEngine;
using Assets._Manager;
using Assets._Client;
using Assets._Controllable;
using Assets._Controllable._EntityPreferences;


public class ConquestTutQuest : Quest
{
	public ConquestPoint conquest;

	[Multiline]
	public string message;
	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.ConquestTut;
		}
	}

	protected override void OnStartQuest ()
	{
		PlayerManager.InputDispatcher.MoveToPositionOnMap(conquest.Position);
		Singleton<CameraController>.instance.freeCamera = true;
		Singleton<CameraController>.instance.SmoothLookAtPoint(conquest.Position);
		Singleton<InputManager>.instance.enabled = false;
		PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(conquest.maxCaptureTime,message);

		// Completion happens only in this handler, so the quest stays open until a capture event
		// reports the local team.
		conquest.onLastCaptureTeamChange += OnConquestCapture;
	}

	void OnConquestCapture(Team before, Team after)
	{
		if(after == Singleton<PlayerManager>.instance.LocalHero.EntityTeam)
		{
			Singleton<InputManager>.instance.enabled = true;
			Singleton<CameraController>.instance.freeCamera = false;
			CompleteQuest();
		}
	}
	#endregion
}
