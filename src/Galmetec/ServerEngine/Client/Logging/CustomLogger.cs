using System;

namespace Galmetec.ServerEngine.Client.Logging
{
    /// <summary>
    /// Writes each message, with its level and UTC time, to the standard output (errors to the
    /// standard error).
    /// </summary>
    public class CustomLogger : ILogger
    {
        public void LogInfo(string message)
        {
            Console.WriteLine(Format("Info", message));
        }

        public void LogWarning(string message)
        {
            Console.WriteLine(Format("Warning", message));
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine(Format("Error", message));
        }

        private static string Format(string level, string message)
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " [" + level + "] " + message;
        }
    }
}
