namespace ScriptableSkills
{
    /// <summary>
    /// The element a hero's skills use, as Hero.Stance values.
    /// </summary>
    public enum ElementStance
    {
        Fire,
        Ice
    }
}
