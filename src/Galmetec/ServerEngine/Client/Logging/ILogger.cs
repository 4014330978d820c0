namespace Galmetec.ServerEngine.Client.Logging
{
    /// <summary>
    /// Where the client library's messages go; set one as LoggingConfiguration.DefaultLogger.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);

        void LogWarning(string message);

        void LogError(string message);
    }
}
