using System;

namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// A request the backend refuses for a broken session is noted here from any thread;
    /// CheckSessionError, polled on the main thread, then raises OnSessionErrorAction once.
    /// </summary>
    public static class SessionHelper
    {
        private static int sessionErrorPending;

        public static event Action OnSessionErrorAction;

        public static void ReportSessionError()
        {
            System.Threading.Interlocked.Exchange(ref sessionErrorPending, 1);
        }

        public static void CheckSessionError()
        {
            if (System.Threading.Interlocked.Exchange(ref sessionErrorPending, 0) == 0)
            {
                return;
            }

            Action handler = OnSessionErrorAction;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
