/*
 * Implements the imported ILogger interface: each message is prefixed with its level and appended
 * as one line to a text file that changes with each UTC day.
 */
using Galmetec.ServerEngine.Client.Logging;
using System;
using System.IO;

public class FileLogger : ILogger {
    public void LogDebug(String message) {
        Log("[Log] " + message);
    }

    public void LogInfo(String message) {
        Log("[Info] " + message);
    }

    public void LogWarning(String message) {
        Log("[Warning] " + message);
    }

    public void LogError(String message) {
        Log("[Error] " + message);
    }

    /// <summary>
    /// Creates the directory if needed, then opens, writes and closes the day's file on every call.
    /// After UTC midnight, messages go to a new file.
    /// </summary>
    void Log(string message) {
        if (!Directory.Exists("C:\\TWBA_Database\\")) {
            Directory.CreateDirectory("C:\\TWBA_Database\\");
        }

        String logFile =
            "C:\\TWBA_Database\\" +
            "log_" +
            DateTime.UtcNow.ToString("yyyy-MM-dd") +
            ".txt";

        var sw = new StreamWriter(logFile, true);
        sw.WriteLine(message);
        sw.Flush();
        sw.Close();
    }
}
