/*
 * Pairs a GameStateType with a GameState and reports whether the type is one of four out-of-game
 * states.
 */
using System;

[Serializable]
public class GameStateItem
{
	public GameStateType Type;
	public GameState State;
	
	public bool IsOutGame
	{
		get
		{
			return Type == GameStateType.LoadingMenu ||
				Type == GameStateType.Login ||
					Type == GameStateType.MainMenu ||
						Type == GameStateType.RoomLobby;
		}
	}
}
