/// <summary>
/// Callback that receives an EntityDataPackage and returns no value.
/// </summary>
public delegate void OnEnityPackageTake(EntityDataPackage data);
