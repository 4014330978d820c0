using System;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Logging;

namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// Runs a task's method, turning an exception into the task's error code, and tells the
    /// registered ServiceErrorHandler about failed tasks.
    /// </summary>
    public static class TaskInspector
    {
        public static IServiceErrorHandler ServiceErrorHandler { get; set; }

        /// <summary>
        /// Worker-thread side: a throwing method leaves a null result and an error code.
        /// </summary>
        public static void Execute(AsyncTask task)
        {
            try
            {
                task.Result = task.TaskMethod != null ? task.TaskMethod() : null;
            }
            catch (Exception e)
            {
                task.Result = null;
                ServiceException serviceException = e as ServiceException;
                if (serviceException != null)
                {
                    task.TaskErrorCode = serviceException.ErrorCode;
                }
                else
                {
                    // A reply that does not parse (bad JSON, or not a boolean or number where one
                    // is expected) surfaces as a FormatException.
                    task.TaskErrorCode = e is FormatException ? TaskErrorCodeEnum.InvalidResponse : TaskErrorCodeEnum.UnknownError;
                }
                LoggingConfiguration.Log(LogLevel.Error, "Task failed (" + task.TaskErrorCode + "): " + e.Message);
            }
        }

        /// <summary>
        /// Main-thread side, called before the task's callback.
        /// </summary>
        public static void Inspect(AsyncTask task)
        {
            IServiceErrorHandler handler = ServiceErrorHandler;
            if (handler == null)
            {
                return;
            }

            switch (task.TaskErrorCode)
            {
                case TaskErrorCodeEnum.NoInternetConnection:
                    handler.NoInternetConnection();
                    break;
                case TaskErrorCodeEnum.InvalidParameters:
                    handler.InvalidParameters();
                    break;
                case TaskErrorCodeEnum.ServerNotAvailable:
                    handler.ServerNotAvailable();
                    break;
                case TaskErrorCodeEnum.InvalidResponse:
                    handler.InvalidResponse();
                    break;
                case TaskErrorCodeEnum.BadSession:
                    handler.BadSession();
                    break;
                case TaskErrorCodeEnum.UpdateRequired:
                    handler.UpdateRequired();
                    break;
                case TaskErrorCodeEnum.UnknownError:
                    handler.UnknownError();
                    break;
            }
        }
    }
}
