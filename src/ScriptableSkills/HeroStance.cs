namespace ScriptableSkills
{
    /// <summary>
    /// Hero.Stance values shared by several heroes' skills; Normal is the default stance 0.
    /// </summary>
    public static class HeroStance
    {
        public const int Normal = 0;
        public const int Firm = 1;
        public const int OnMountDismounting = 2;
    }
}
