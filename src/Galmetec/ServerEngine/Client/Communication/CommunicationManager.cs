using System;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// Hands out the communication every service call uses, and keeps what all requests share: the
    /// session the backend gave at login.
    /// </summary>
    public static class CommunicationManager
    {
        private static readonly object sync = new object();
        private static string sessionToken;

        public static Func<TargetPlatform> GetPlatformFunc { get; set; }

        public static string SessionToken
        {
            get
            {
                lock (sync)
                {
                    return sessionToken;
                }
            }
            set
            {
                lock (sync)
                {
                    sessionToken = value;
                }
            }
        }

        public static IClientCommunication GetClientCommunicationInstance()
        {
            return new HttpClientCommunication();
        }
    }
}
