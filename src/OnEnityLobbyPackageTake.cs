/// <summary>
/// Callback that receives an EntityLobbyDataPackage and returns no value.
/// </summary>
public delegate void OnEnityLobbyPackageTake(EntityLobbyDataPackage data);
