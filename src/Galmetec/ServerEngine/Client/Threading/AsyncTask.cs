using System;

namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// One service call: TaskMethod runs on a worker thread, then Callback gets its result on the
    /// main thread. A failed TaskMethod gives a null result with TaskErrorCode telling why.
    /// </summary>
    public class AsyncTask
    {
        public AsyncTask()
        {
            Priority = AsyncTaksPriorityEnum.Low;
            TaskErrorCode = TaskErrorCodeEnum.None;
        }

        public Func<object> TaskMethod { get; set; }

        public Action<object, AsyncTask> Callback { get; set; }

        public AsyncTaksPriorityEnum Priority { get; set; }

        /// <summary>
        /// Anything the caller wants back in its callback.
        /// </summary>
        public object Context { get; set; }

        public object Result { get; set; }

        public TaskErrorCodeEnum TaskErrorCode { get; set; }
    }
}
