/// <summary>
/// Two delegates with identical signatures: previous level, new level and skill.
/// </summary>
public delegate void OnSkillLevelChange(int before, int after, Skill skill);
public delegate void OnSkillLevelChanged(int before, int after, Skill skill);
