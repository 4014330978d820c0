namespace _GUI._Daikon.HUD.Item
{
    /// <summary>
    /// What a skill button of the HUD triggers.
    /// </summary>
    public enum SkillHUDItemType
    {
        Skill,
        Teleport,
        Ping
    }
}
