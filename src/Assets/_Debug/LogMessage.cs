/*
 * Holds one log entry: its type, growable text, captured stack trace and related Unity object.
 */
namespace Assets._Debug
{
    using System;
    using System.Diagnostics;
    using System.Text;
    using UnityEngine;

    internal class LogMessage
    {
        public DebugManager.LogType type;
        public StringBuilder message;
        public StackTrace stack;
        public UnityEngine.Object gameObject;
    }
}
