namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// Told on the main thread, before the task's callback runs, why a task failed.
    /// </summary>
    public interface IServiceErrorHandler
    {
        void NoInternetConnection();

        void InvalidParameters();

        void ServerNotAvailable();

        void InvalidResponse();

        void BadSession();

        void UpdateRequired();

        void UnknownError();
    }
}
