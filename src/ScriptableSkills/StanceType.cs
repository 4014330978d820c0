namespace ScriptableSkills
{
    /// <summary>
    /// Shapeshifter forms as Hero.Stance values; human is the default stance 0.
    /// </summary>
    public enum StanceType
    {
        HumanForm,
        BearForm,
        WolfForm
    }
}
