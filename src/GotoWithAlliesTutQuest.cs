/*
 * Runs the goto step and also sets the move target of the first alliesCount members of the local
 * player's team to the same target, in the team's enumeration order.
 */
using UnityEngine;
using System.Linq;
using Assets._Manager;
using Assets._Client;
using Assets._Controllable;

public class GotoWithAlliesTutQuest : GotoTutQuest
{
	public int alliesCount = 1;
	#region implemented abstract members of Quest

	public override QuestType QuestType
	{
		get
		{
			return QuestType.GotoWithAlliesTut;
		}
	}

	protected override void OnStartQuest ()
	{
		base.OnStartQuest ();
		// The array follows the order of LocalPlayerTeam, which can contain the local hero itself.
		var allies = PlayerManager.instance.LocalPlayerTeam.ToArray();
		for(int i = 0;i<alliesCount;i++)
		{
			var ally = allies[i];
			ally.MoveTargetPosition = target.position;
		}
	}
	#endregion
}
