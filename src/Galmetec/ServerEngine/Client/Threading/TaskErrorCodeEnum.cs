namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// Why a task's method failed; one value for each IServiceErrorHandler method.
    /// </summary>
    public enum TaskErrorCodeEnum
    {
        None,
        NoInternetConnection,
        InvalidParameters,
        ServerNotAvailable,
        InvalidResponse,
        BadSession,
        UpdateRequired,
        UnknownError
    }
}
