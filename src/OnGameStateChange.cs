/// <summary>
/// Callback that receives the previous and the new GameStateType, in that order.
/// </summary>
public delegate void OnGameStateChange(GameStateType before, GameStateType after);
