/*
 * Adapts the server engine client's ILogger to Unity, sending every level through plain Debug.Log,
 * errors and warnings included.
 */
namespace Assets._Debug
{
    using Galmetec.ServerEngine.Client.Logging;
    using UnityEngine;
    
    public class CustromLog : ILogger
    {
        public CustromLog()
        {
        }

        public void LogDebug(string message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// Errors go out at info level, not through Debug.LogError.
        /// </summary>
        public void LogError(string message)
        {
            Debug.Log(message);
        }

        public void LogInfo(string message)
        {
            Debug.Log(message);
        }

        public void LogWarning(string message)
        {
            Debug.Log(message);
        }
    }
}
