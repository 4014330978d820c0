namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// A mutagen as the backend stores it.
    /// </summary>
    public class Mutagen
    {
        public string DefId { get; set; }
    }
}
