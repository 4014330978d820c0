namespace ScriptableSkills
{
    /// <summary>
    /// Hero.Stance values of a hero with two stances; Stance1 is the default stance 0.
    /// </summary>
    public enum UsedStances
    {
        Stance1,
        Stance2
    }
}
