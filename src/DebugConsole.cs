using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The in-game console. A typed line is split at spaces: the first word names a registered
/// command, which gets the whole split line (args[0] is the name) and whose answer is printed
/// below the line. Remote commands also get the hero controller they act on; typed here they get
/// none, and their handlers forward them (DebugManager.RemoteCommand). The console also prints the
/// engine's log, which it hands on through logHandleEvent, and the watched variables.
/// </summary>
public class DebugConsole : Singleton<DebugConsole>
{
	public delegate object DebugCommand(params string[] args);
	public delegate object DebugRemoteCommand(string[] args, HeroMasterController controller);

	public enum MessageType
	{
		NORMAL,
		WARNING,
		ERROR,
		INPUT,
		OUTPUT
	}

	private class Message
	{
		public string text;
		public MessageType type;

		public override string ToString()
		{
			return type == MessageType.INPUT ? "> " + text : text;
		}
	}

	private class Command
	{
		public DebugCommand local;
		public DebugRemoteCommand remote;
		public string[] help;
	}

	private const int MaxMessages = 200;

	private static readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();
	private static readonly Dictionary<string, WatchVarBase> watchVars = new Dictionary<string, WatchVarBase>();
	private static readonly List<Message> messages = new List<Message>();

	public static event Application.LogCallback logHandleEvent;

	public static bool IsOpen { get; set; }

	public FPSCounter Fps = new FPSCounter();

	/// <summary>
	/// Part of the screen height the open console covers.
	/// </summary>
	private float heightFraction = 0.5f;
	private string inputLine = string.Empty;

	protected override void Awake()
	{
		base.Awake();
		StartCoroutine(Fps.Update());
		Application.RegisterLogCallback(HandleLog);
		RegisterCommand("help", Help, "Lists the commands");
		RegisterCommand("size", CMDSize, "Console height: small, normal or big");
	}

	protected override void OnDestroy()
	{
		if (instance == this)
		{
			Application.RegisterLogCallback(null);
		}
		base.OnDestroy();
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			IsOpen = !IsOpen;
		}
	}

	private void OnGUI()
	{
		if (!IsOpen)
		{
			return;
		}

		float height = Screen.height * heightFraction;
		GUI.Box(new Rect(0, 0, Screen.width, height), string.Empty);
		const float lineHeight = 20f;
		int lines = Mathf.Max(0, (int)(height / lineHeight) - 1 - watchVars.Count);
		float y = 0f;
		foreach (WatchVarBase watchVar in watchVars.Values)
		{
			GUI.Label(new Rect(4, y, Screen.width - 8, lineHeight), watchVar.Name + ": " + watchVar);
			y += lineHeight;
		}
		foreach (Message message in messages.Skip(Math.Max(0, messages.Count - lines)))
		{
			GUI.Label(new Rect(4, y, Screen.width - 8, lineHeight), message.ToString());
			y += lineHeight;
		}

		Event current = Event.current;
		if (current.type == EventType.KeyDown && (current.keyCode == KeyCode.Return || current.keyCode == KeyCode.KeypadEnter))
		{
			Execute(inputLine);
			inputLine = string.Empty;
			current.Use();
		}
		inputLine = GUI.TextField(new Rect(0, height - lineHeight, Screen.width, lineHeight), inputLine);
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		Log(logString, type == LogType.Log ? MessageType.NORMAL : type == LogType.Warning ? MessageType.WARNING : MessageType.ERROR);
		if (logHandleEvent != null)
		{
			logHandleEvent(logString, stackTrace, type);
		}
	}

	#region Commands

	/// <summary>
	/// A name registered again is taken over by the newer handler.
	/// </summary>
	public static void RegisterCommand(string name, DebugCommand command, params string[] help)
	{
		commands[name] = new Command { local = command, help = help };
	}

	public static void RegisterRemoteCommand(string name, DebugRemoteCommand command, params string[] help)
	{
		commands[name] = new Command { remote = command, help = help };
	}

	public static void UnRegisterCommand(string name)
	{
		Command command;
		if (commands.TryGetValue(name, out command) && command.local != null)
		{
			commands.Remove(name);
		}
	}

	public static void UnRegisterRemoteCommand(string name)
	{
		Command command;
		if (commands.TryGetValue(name, out command) && command.remote != null)
		{
			commands.Remove(name);
		}
	}

	/// <summary>
	/// Runs a typed line and prints it with the command's answer, which it also returns. A remote
	/// command gets the controller it acts on: null when typed into this console.
	/// </summary>
	public static object Execute(string commandString, HeroMasterController controller = null)
	{
		string[] args = commandString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (args.Length == 0)
		{
			return null;
		}

		Log(commandString.Trim(), MessageType.INPUT);
		Command command;
		if (!commands.TryGetValue(args[0], out command))
		{
			string unknown = "Command " + args[0] + " not found";
			Log(unknown, MessageType.ERROR);
			return unknown;
		}

		object result;
		try
		{
			result = command.remote != null ? command.remote(args, controller) : command.local(args);
		}
		catch (Exception e)
		{
			result = e.GetType().Name + ": " + e.Message;
			Log(result, MessageType.ERROR);
			return result;
		}
		if (result != null && result.ToString().Length > 0)
		{
			Log(result, MessageType.OUTPUT);
		}
		return result;
	}

	private static object Help(params string[] args)
	{
		StringBuilder builder = new StringBuilder();
		foreach (KeyValuePair<string, Command> command in commands.OrderBy(pair => pair.Key, StringComparer.Ordinal))
		{
			builder.Append(command.Key);
			if (command.Value.help != null && command.Value.help.Length > 0)
			{
				builder.Append(" - ").Append(string.Join(" ", command.Value.help));
			}
			builder.AppendLine();
		}
		return builder.ToString();
	}

	public object CMDSize(params string[] args)
	{
		string size = args.Length > 0 ? args[args.Length - 1] : string.Empty;
		switch (size)
		{
			case "small":
				heightFraction = 0.25f;
				break;
			case "normal":
				heightFraction = 0.5f;
				break;
			case "big":
				heightFraction = 1f;
				break;
			default:
				return "Usage: size small|normal|big";
		}
		return "Console size " + size;
	}

	#endregion

	#region Log

	public static void Log(object message, MessageType type = MessageType.NORMAL)
	{
		messages.Add(new Message { text = message == null ? "null" : message.ToString(), type = type });
		if (messages.Count > MaxMessages)
		{
			messages.RemoveAt(0);
		}
	}

	/// <summary>
	/// The text of the last line printed, empty while there is none.
	/// </summary>
	public static string LastLogMessage()
	{
		return messages.Count == 0 ? string.Empty : messages[messages.Count - 1].text;
	}

	#endregion

	#region Watch variables

	public static void RegisterWatchVar(WatchVarBase watchVar)
	{
		watchVars[watchVar.Name] = watchVar;
	}

	public static void UnRegisterWatchVar(string name)
	{
		watchVars.Remove(name);
	}

	#endregion
}
