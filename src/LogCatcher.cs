/*
 * Collects every Unity log line arriving through DebugConsole into one shared buffer. Before it
 * does, it drops repeats and a few noisy messages, then fans each line out to static events by log
 * type. Two console commands let the buffer be saved to PlayerPrefs on each log and printed back
 * in chunks.
 */
#define DEBUG_CONSOLE

using System.Collections.Generic;
using System.Text;
using UnityEngine;

  public class LogCatcher : MonoBehaviour {
    public bool collapseLogs;    
    public static LogCatcher instance;

    public delegate void OnErrorOrExceptionLog(string logString, string stackTrace);
    public delegate void OnWarrningLog(string logString, string stackTrace);
    public delegate void OnInfoLog(string logString, string stackTrace);
    public delegate void OnAnyLog(string logString, string stackTrace, LogType type);    

    public static event OnErrorOrExceptionLog onErrorOrExceptionLog;
    
    public static event OnWarrningLog onWarrningLog;
    public static event OnInfoLog onInfoLog;
    public static event OnAnyLog onAnyLog;

    /// <summary>
    /// These hash sets are static, so the duplicate check spans the whole session until ClearLogs
    /// is called.
    /// </summary>
    public static HashSet<int> outputOccurred = new HashSet<int>();
    public static HashSet<int> stackOccurred = new HashSet<int>();

    public static StringBuilder fullLog = new StringBuilder();
        
    
    void Awake(){
      instance = this;
      DebugConsole.logHandleEvent += HandleLog;
    }

    /// <summary>
    /// Removing before adding keeps exactly one subscription, even though Awake already added one.
    /// </summary>
    void Start() {
      DebugConsole.logHandleEvent -= HandleLog;
      DebugConsole.logHandleEvent += HandleLog;
      DebugConsole.RegisterCommand("EnableLogSave", EnableLogSave);
      DebugConsole.RegisterCommand("PrintLastLog", PrintLastLog);
    }
     
    protected void HandleLog(string logString, string stackTrace, UnityEngine.LogType type) {
      if (collapseLogs) {
        int logHash = logString.GetHashCode();
        int stackHash = stackTrace.GetHashCode();
        // The two hashes are checked separately. A line is skipped when its text and its stack
        // have each been seen before, unless it starts with '@', which keeps the printed chunks of
        // a saved log from being collapsed.
        if (outputOccurred.Contains(logHash) && stackOccurred.Contains(stackHash) && (logString.Length == 0 || logString[0] != '@')) {
          return;
        }
        outputOccurred.Add(logHash);
        stackOccurred.Add(stackHash);
      }

      // Log lines containing any of these substrings are neither stored nor forwarded.
      if (logString.Contains("Profiler") ||
         logString.Contains("Could not extract GUID") ||
         logString.Contains("DontDestroyOnLoad") ||
         logString.Contains("You can only have one instance of this singleton object in existence.")) {
        return;
      }
      
        
      StaticHandleLog(logString, stackTrace, type);
    }

    /// <summary>
    /// Every log is kept in fullLog, the log the reports send. Error, Exception and Assert all go
    /// to the error event; every log also goes to onAnyLog regardless of type.
    /// </summary>
    public static void StaticHandleLog(string logString, string stackTrace, UnityEngine.LogType type) {
      fullLog.AppendLine(logString);
      if (onErrorOrExceptionLog != null)
      {
          if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
              onErrorOrExceptionLog(logString, stackTrace);
      }

      if (onWarrningLog != null && type == LogType.Warning) {
        onWarrningLog(logString, stackTrace);
      }
      if (onInfoLog != null && type == LogType.Log) {
        onInfoLog(logString, stackTrace);
      }
      if (onAnyLog != null) {
        onAnyLog(logString, stackTrace, type);
      }
    }

    /// <summary>
    /// The saved log is printed in 10000-character pieces wrapped in '@'. For a 25000-character
    /// log, the loop prints two pieces and the final call prints the rest. The coroutine then
    /// prints everything again at the end of the frame.
    /// </summary>
    static object PrintLastLog(string[] args)
    {
      string lastLog = PlayerPrefs.GetString("LastLog");
      int offset = 0;
      int logSize = 10000;
      while (offset + logSize < lastLog.Length) {
        Debug.Log("@"+lastLog.Substring(offset, logSize)+"@");
        offset += logSize;
      }
      Debug.Log("@"+lastLog.Substring(offset, lastLog.Length - offset - 1)+"@");
      instance.StartCoroutine(PrintLastLogCoroutine());
      return string.Empty;
    }

    public static System.Collections.IEnumerator PrintLastLogCoroutine() {
      yield return new WaitForEndOfFrame();
      Debug.Log("PrintLastLog(again?)");
      string fullLog = PlayerPrefs.GetString("LastLog");
      int offset = 0;
      int logSize = 10000;
      while (offset + logSize < fullLog.Length) {
        UnityEngine.Debug.Log("@" + fullLog.Substring(offset, logSize) + "@");
        offset += logSize;
      }
      Debug.Log("@"+fullLog.Substring(offset, fullLog.Length - offset - 1) + "@");
    }

    /// <summary>
    /// Remove-then-add keeps repeated "EnableLogSave" commands from attaching SaveLog more than
    /// once.
    /// </summary>
    static object EnableLogSave(string[] args) {      
      onAnyLog -= SaveLog;
      onAnyLog += SaveLog;
      return "Enabled";
    }
    /// <summary>
    /// Each call rewrites the whole accumulated log into PlayerPrefs under "LastLog".
    /// </summary>
    public static void SaveLog(string logString, string stackTrace, LogType type) {      
      PlayerPrefs.SetString("LastLog", fullLog.ToString());
    }

    /// <summary>
    /// The error, warning and info events are cleared outright, but onAnyLog only loses SaveLog, so
    /// other subscribers stay attached.
    /// </summary>
    protected void OnDestroy()
    {
      instance = null;
      onErrorOrExceptionLog = null;
      onWarrningLog = null;
      onInfoLog = null;
      onAnyLog -= SaveLog;
    }

    public static void ClearLogs() {
      outputOccurred.Clear();
      stackOccurred.Clear();
      fullLog.Length = 0;
    }
  }
