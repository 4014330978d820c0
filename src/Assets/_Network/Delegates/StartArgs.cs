using System;

namespace Assets._Network.Delegates
{
	/// <summary>
	/// Passes the match start time, in milliseconds, to the StartGame handlers.
	/// </summary>
	public class StartArgs : EventArgs
	{
        public StartArgs(int startTime)
        {
            StartTime = startTime;
        }

        public int StartTime { get; private set; }
	}
}
