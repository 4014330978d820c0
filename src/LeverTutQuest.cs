/*
 * Lever version of the capture step. It sets the lever's capture time, snaps the camera to it,
 * disables input and shows the message for that time. Once the local hero's team becomes the last
 * capturing team, it restores input and camera and completes. A missing lever makes it complete at
 * once.
 */
using UnityEngine;
using Assets._Client;
using Assets._Manager;

public class LeverTutQuest : Quest
{
	[Multiline]
	public string message;
	public ConquestPoint lever;
	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.LeverTut;
		}
	}
	public float leverCaptureTime = 10f;
	protected override void OnStartQuest ()
	{
		if (lever == null) {
				CompleteQuest();
				Debug.LogWarning("NULL Lever");
				return;
		}
		Singleton<CameraController>.instance.freeCamera = true;
		Singleton<CameraController>.instance.LookAtPoint(lever.Position);
		Singleton<InputManager>.instance.enabled = false;
		// Set before the message, so the message duration equals the new capture time.
		lever.maxCaptureTime = leverCaptureTime;
		PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(lever.maxCaptureTime,message);

		lever.onLastCaptureTeamChange += OnConquestCapture;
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
