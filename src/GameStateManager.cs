/*
 * Switches the game between states tracked in the static Current and Previous fields. GoToState
 * exits the old state's logic and then its GUI, fetches the new state from GameStates, enters its
 * logic and then its GUI, and raises events around the switch.
 */
using System;
using UnityEngine;

public delegate void OnGameStateChange(GameStateType from, GameStateType to);

public class GameStateManager : PersistentSingleton<GameStateManager>
{
	public static GameStateItem Current;
	public static GameStateItem Previous;

	public static GameStateType incomingStateType;

	public event Action<GameStateType> onStateChanged;
	public event OnGameStateChange onStateChange;

	public static IGameState GoToState(GameStateType type, bool force = false)
	{
		// incomingStateType holds the target while the exit and enter calls run.
		incomingStateType = type;
		if (Current != null)
		{
			// Notify
			if (instance.onStateChange != null)
				instance.onStateChange(Current.Type, type);

			// onStateChange fires before this check, so listeners also hear requests for the state
			// that is already current, even when nothing changes.
			if (Current.Type == type && !force)
				return Current.State;

			Current.State.ExitLogic();
			Current.State.ExitGUI();
		}


		Previous = Current;
		Current = GameStates.instance.GetGameStateItem(type);
		
		Current.State.EnterLogic();
		Current.State.EnterGUI();

		if (instance.onStateChanged != null)
		{
			instance.onStateChanged(type);
		}
		incomingStateType = GameStateType.None;

		return Current.State;
	}

	protected override void OnDestroy()
	{
		// Only the live singleton instance clears Current.
		if (instance == this)
		{
			Current = null;
		}
		base.OnDestroy();
	}
}
