/*
 * Event arguments that carry a short return code, which is set only by the constructor.
 */
using System;

namespace Assets._Network.Delegates
{
	public class CommandArgs : EventArgs
	{
        public CommandArgs(short returnCode)
        {
            ReturnCode = returnCode;
        }

        public short ReturnCode { get; private set; }
	}
}
