/*
 * Implements IServiceErrorHandler by logging every service failure at Error level through
 * DebugManager. Each of the seven methods makes the same call, passing this handler and a null
 * second argument, and none of them retries, raises or changes any state.
 */
using Assets._Debug;
using Galmetec.ServerEngine.Client.Threading;

namespace Assets._GalmetecServerEngine
{
    class ServiceErrorHandler:IServiceErrorHandler
    {
        public ServiceErrorHandler()
        {
        }
        /// <summary>
        /// Each handler only logs; control returns to the caller with nothing recovered.
        /// </summary>
        public void NoInternetConnection()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void InvalidParameters()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void ServerNotAvailable()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void InvalidResponse()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void BadSession()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void UpdateRequired()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }

        public void UnknownError()
        {
            DebugManager.LogCommand(this, null, DebugManager.LogType.Error);
        }
    }
}
