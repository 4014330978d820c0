using System.Collections.Generic;
using System.Threading;

namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// Runs added tasks on background worker threads, highest priority first, and keeps each
    /// finished task until the main thread takes it with RunNextCallback, so callbacks never run on
    /// a worker. The queues are shared by every instance.
    /// </summary>
    public class AsyncCallManager
    {
        private const int WorkerCount = 3;

        private static readonly object sync = new object();
        private static readonly List<AsyncTask> pendingTasks = new List<AsyncTask>();
        private static readonly Queue<AsyncTask> finishedTasks = new Queue<AsyncTask>();
        private static readonly Dictionary<AsyncTask, int> taskGenerations = new Dictionary<AsyncTask, int>();
        private static int generation;
        private static int workersStarted;

        public static void AddTask(AsyncTask task)
        {
            if (task == null)
            {
                return;
            }

            lock (sync)
            {
                pendingTasks.Add(task);
                taskGenerations[task] = generation;
                while (workersStarted < WorkerCount)
                {
                    Thread worker = new Thread(WorkerLoop);
                    worker.IsBackground = true;
                    worker.Name = "AsyncCallManager worker " + workersStarted;
                    worker.Start();
                    workersStarted++;
                }
                Monitor.Pulse(sync);
            }
        }

        /// <summary>
        /// Runs the callback of the oldest finished task on the calling thread; false when no task
        /// has finished.
        /// </summary>
        public bool RunNextCallback()
        {
            AsyncTask task;
            lock (sync)
            {
                if (finishedTasks.Count == 0)
                {
                    return false;
                }
                task = finishedTasks.Dequeue();
            }

            TaskInspector.Inspect(task);
            if (task.Callback != null)
            {
                task.Callback(task.Result, task);
            }
            return true;
        }

        /// <summary>
        /// Drops the tasks not started yet and the callbacks not run yet; tasks already running
        /// finish without calling back.
        /// </summary>
        public void Flush()
        {
            lock (sync)
            {
                generation++;
                foreach (AsyncTask task in pendingTasks)
                {
                    taskGenerations.Remove(task);
                }
                pendingTasks.Clear();
                finishedTasks.Clear();
            }
        }

        private static void WorkerLoop()
        {
            while (true)
            {
                AsyncTask task;
                lock (sync)
                {
                    while (pendingTasks.Count == 0)
                    {
                        Monitor.Wait(sync);
                    }
                    task = TakeHighestPriority();
                }

                TaskInspector.Execute(task);

                lock (sync)
                {
                    int taskGeneration;
                    if (taskGenerations.TryGetValue(task, out taskGeneration))
                    {
                        taskGenerations.Remove(task);
                        if (taskGeneration == generation)
                        {
                            finishedTasks.Enqueue(task);
                        }
                    }
                }
            }
        }

        private static AsyncTask TakeHighestPriority()
        {
            int best = 0;
            for (int i = 1; i < pendingTasks.Count; i++)
            {
                if (pendingTasks[i].Priority > pendingTasks[best].Priority)
                {
                    best = i;
                }
            }
            AsyncTask task = pendingTasks[best];
            pendingTasks.RemoveAt(best);
            return task;
        }
    }
}
