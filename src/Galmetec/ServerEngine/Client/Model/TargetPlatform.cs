namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The platform a request comes from, as CommunicationManager.GetPlatformFunc reports it.
    /// </summary>
    public enum TargetPlatform
    {
        Editor,
        Android,
        iOS,
        WebGL,
        Standalone
    }
}
