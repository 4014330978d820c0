/*
 * Filters messages by level and passes the rest to DefaultLogger. The threshold starts at Warning,
 * so Information messages are dropped until LoggerLevel is lowered.
 */
namespace Galmetec.ServerEngine.Client.Logging
{
    /// <summary>
    /// The library logs nothing until a DefaultLogger is set.
    /// </summary>
    public static class LoggingConfiguration
    {
        static LoggingConfiguration()
        {
            LoggerLevel = LogLevel.Warning;
        }

        public static ILogger DefaultLogger { get; set; }

        public static LogLevel LoggerLevel { get; set; }

        public static void Log(LogLevel level, string message)
        {
            ILogger logger = DefaultLogger;
            // The comparison follows enum order: Information, Warning, Error, None. Setting
            // LoggerLevel to None drops every real level. The None test also drops a message that
            // is itself logged at level None.
            if (logger == null || level < LoggerLevel || level == LogLevel.None)
            {
                return;
            }

            switch (level)
            {
                case LogLevel.Information:
                    logger.LogInfo(message);
                    break;
                case LogLevel.Warning:
                    logger.LogWarning(message);
                    break;
                default:
                    logger.LogError(message);
                    break;
            }
        }
    }
}
