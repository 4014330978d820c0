namespace Galmetec.ServerEngine.Client.Logging
{
    /// <summary>
    /// Messages below LoggingConfiguration.LoggerLevel are dropped; None drops all of them.
    /// </summary>
    public enum LogLevel
    {
        Information,
        Warning,
        Error,
        None
    }
}
