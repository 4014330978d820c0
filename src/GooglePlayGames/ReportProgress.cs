/*
 * Internal delegate taking an id, a double progress value and a callback for a bool result.
 */
using System;

namespace GooglePlayGames
{
    internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
