namespace Assets._Animations.CustomAnimationControllers
{
    /// <summary>
    /// Stance values a mounted hero's animator reads: on foot, or riding.
    /// </summary>
    public static class AnimStance
    {
        public const int Idle = 0;
        public const int Walk = 1;
    }
}
