namespace ScriptableSkills
{
    /// <summary>
    /// Custom animations the troll's skills play on their hero, as compound states (custom
    /// animation number times 100000), the numbers its animation controller reacts to.
    /// </summary>
    public enum UsedHeroAnimations
    {
        Run = 300000,
        Silence = 900000,
        DeathPose = 1300000
    }
}
