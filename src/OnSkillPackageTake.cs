/// <summary>
/// Callback that receives a SkillDataPackage and returns no value.
/// </summary>
public delegate void OnSkillPackageTake(SkillDataPackage data);
