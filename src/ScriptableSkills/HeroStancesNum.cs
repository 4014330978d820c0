namespace ScriptableSkills
{
    /// <summary>
    /// Hero.Stance values of a hero with a wolf form.
    /// </summary>
    public enum HeroStancesNum
    {
        HUMAN,
        WOLF
    }
}
