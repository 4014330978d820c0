namespace Galmetec.ServerEngine.Client.Communication
{
    using System;

    /// <summary>
    /// Carries a session error from the thread that met it to the main thread: the communication
    /// side calls SetSessionError, and CheckSessionError, polled on the main thread, raises
    /// OnSessionErrorAction once per error.
    /// </summary>
    public static class SessionHelper
    {
        private static volatile bool sessionError;

        public static event Action OnSessionErrorAction;

        public static void SetSessionError()
        {
            sessionError = true;
        }

        public static void CheckSessionError()
        {
            if (!sessionError)
                return;
            sessionError = false;
            if (OnSessionErrorAction != null)
                OnSessionErrorAction();
        }
    }
}
