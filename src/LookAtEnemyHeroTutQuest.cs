/*
 * Places the first countOfEnemies enemy heroes in a row at teleportTo, either teleporting them or
 * only setting their move target. If lookAtTime is positive, it frees the camera to show the last
 * placed enemy with the message, waits, then returns the camera to the local hero. The quest
 * completes afterwards, or right after the placement when lookAtTime is zero or less.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Assets._Manager;
using Assets._Client;
using Assets._Controllable;

public class LookAtEnemyHeroTutQuest : Quest
{
	public float lookAtTime;
	public bool allowTeleport = true;
	public Transform teleportTo;
	[Multiline]
	public string message;
	public int countOfEnemies = 1;

	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.LookAtEnemyHeroTut;
		}
	}

	protected override void OnStartQuest ()
	{
		StartCoroutine(StartLooking());
	}

	IEnumerator StartLooking ()
	{
		IHeroControllable enemyHero = null;
		var enemies = PlayerManager.instance.LocalPlayerEnemyTeam.ToArray();

		for(int i = 0;i<countOfEnemies;i++)
		{
			enemyHero = enemies[i];
			// Each enemy is offset along its own forward axis by i times its diameter; with radius
			// 0.5, the enemy at i = 2 lands 2 units ahead of teleportTo.
			var targetPos = teleportTo.position + enemyHero.Trans.forward * i * enemyHero.Radius*2f;
			if(allowTeleport)
				enemyHero.Position = targetPos;
			// The move target is set either way, so enemies that were not teleported are also
			// ordered to the spot.
			enemyHero.MoveTargetPosition = targetPos;
		}
		if(lookAtTime > 0)
		{
			Singleton<CameraController>.instance.freeCamera = true;
			// enemyHero holds the last enemy from the loop, so the camera shows the far end of the
			// row.
			Singleton<CameraController>.instance.SmoothLookAtPoint(enemyHero.Position);
			PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(lookAtTime,message);
			yield return new WaitForSeconds(lookAtTime);
			Singleton<CameraController>.instance.freeCamera = false;
			Singleton<CameraController>.instance.SmoothLookAtPoint(PlayerManager.instance.LocalHero.Position);
		}
		CompleteQuest();
	}
	#endregion
}
