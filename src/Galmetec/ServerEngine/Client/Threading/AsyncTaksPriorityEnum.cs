namespace Galmetec.ServerEngine.Client.Threading
{
    /// <summary>
    /// Order in which queued tasks are started: every waiting High task runs before any Medium one,
    /// and Medium before Low; tasks of one priority run in the order they were added.
    /// </summary>
    public enum AsyncTaksPriorityEnum
    {
        Low,
        Medium,
        High
    }
}
