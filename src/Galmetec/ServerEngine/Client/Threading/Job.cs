using System.Threading;

/// <summary>
/// Work done off the main thread: Start runs ThreadFunction on a background thread of its own.
/// </summary>
public class Job
{
    private Thread thread;

    public virtual void Start()
    {
        thread = new Thread(ThreadFunction);
        thread.IsBackground = true;
        thread.Start();
    }

    protected virtual void ThreadFunction()
    {
    }
}
