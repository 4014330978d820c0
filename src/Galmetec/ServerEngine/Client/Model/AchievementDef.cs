namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// An achievement and the progress that earns it.
    /// </summary>
    public class AchievementDef
    {
        public string Id { get; set; }

        public int MaxProgress { get; set; }
    }
}
