/*
 * Finds the first entry in stateItems that matches a state type or a state object, and returns
 * null when nothing matches.
 */
using UnityEngine;

public class GameStates : PersistentSingleton<GameStates> {
	
	public GameStateItem[] stateItems;
	
	public GameStateItem GetGameStateItem(GameStateType type)
	{
		foreach (GameStateItem item in stateItems) {
			if(item.Type == type)
			{
				return item;
			}
		}
		return null;
	}
	
	public GameStateItem GetGameStateItem(IGameState state)
	{
		foreach (GameStateItem item in stateItems) {
			if(item.State == state)
			{
				return item;
			}
		}
		return null;
	}
}
