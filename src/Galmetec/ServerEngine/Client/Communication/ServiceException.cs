using System;
using Galmetec.ServerEngine.Client.Threading;

namespace Galmetec.ServerEngine.Client.Communication
{
    /// <summary>
    /// A request that got no usable reply, with the reason as a task error code.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(TaskErrorCodeEnum errorCode, string message, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }

        public TaskErrorCodeEnum ErrorCode { get; private set; }
    }
}
