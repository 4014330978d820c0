namespace ScriptableSkills
{
    /// <summary>
    /// Indexes of a hero's skills, as GetSkill takes them.
    /// </summary>
    public static class SkillSlot
    {
        public const int Movement = 1;
        public const int Special = 2;
    }
}
