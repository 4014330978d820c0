/// <summary>
/// Callback that receives a newly created ISpawnControllable and returns nothing.
/// </summary>
public delegate void SpawnCreatedEvent(ISpawnControllable spawn);
