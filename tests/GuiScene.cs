using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using _GUI._Daikon.Popup;
using Host;
using UnityEngine;

/// <summary>
/// What the GUI jobs' tests build of the scenes and layouts: controls as a layout would hold them,
/// the state machine's states each on its own child object, and a content server on loopback that
/// serves the files a test writes, with the outside host names the code downloads from pointed at it.
/// </summary>
internal static class GuiScene
{
    internal static T Child<T>(Component parent, string name = null) where T : Component
    {
        var child = new GameObject(name ?? typeof(T).Name);
        child.transform.parent = parent.transform;
        return child.AddComponent<T>();
    }

    // The updater as the main scene finds it, its own start long over.
    internal static UpdateManager Updater()
    {
        var holder = new GameObject("UpdateManager");
        holder.SetActive(false);
        UpdateManager updater = holder.AddComponent<UpdateManager>();
        updater.guiContainers = new List<GameObject>();
        updater.enabled = false;
        holder.SetActive(true);
        return updater;
    }

    // The common layout's popup and its dialog, which every menu and state shows its messages in.
    internal static UIPopup Popup()
    {
        var panel = new GameObject("Popup");
        panel.SetActive(false);
        panel.AddComponent<dfPanel>();
        UIPopup popup = panel.AddComponent<UIPopup>();
        var dialog = Child<dfPanel>(popup, "Dialog");
        popup.Dialog = dialog.gameObject.AddComponent<UIDialog>();
        popup.Dialog.textMessage = Child<dfLabel>(dialog, "Message");
        popup.Dialog.buttonLeft = Button(dialog, "ButtonLeft");
        popup.Dialog.buttonCenter = Button(dialog, "ButtonCenter");
        popup.Dialog.buttonRight = Button(dialog, "ButtonRight");
        popup.Dialog.preloader = Child<dfSprite>(dialog, "Preloader").gameObject;
        panel.SetActive(true);
        return popup;
    }

    private static dfButton Button(Component parent, string name)
    {
        dfButton button = Child<dfButton>(parent, name);
        button.BackgroundSprite = "button-red";
        button.FocusSprite = "button-red-focus";
        button.gameObject.AddComponent<ControlNavigation>();
        return button;
    }

    internal static GameStates States(params Type[] states)
    {
        var items = new List<GameStateItem>();
        GameStates machine = new GameObject("GameStates").AddComponent<GameStates>();
        foreach (Type state in states)
        {
            var type = (GameStateType)Enum.Parse(typeof(GameStateType), state.Name.Replace("State", string.Empty));
            var holder = new GameObject(state.Name);
            holder.transform.parent = machine.transform;
            items.Add(new GameStateItem { Type = type, State = (GameState)holder.AddComponent(state) });
        }
        machine.stateItems = items.ToArray();
        new GameObject("GameStateManager").AddComponent<GameStateManager>();
        return machine;
    }

    // A content server serving the files (path -> text) written to a folder of the tests' own, the
    // host names the code downloads from pointed at it.
    internal static ContentServer Content(Dictionary<string, string> files)
    {
        string folder = Path.Combine(AppContext.BaseDirectory, "TestContent");
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file.Key)));
            File.WriteAllText(Path.Combine(folder, file.Key), file.Value);
        }
        var server = new ContentServer(folder, 0);
        server.Start();
        PlayerLoop.hosts["devserver.example"] = server.Url;
        return server;
    }

    internal static void RunUntil(Func<bool> done, int seconds = 10)
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < deadline)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
    }
}

/// <summary>
/// A web server on loopback standing in for an outside host the code posts forms to (the bug
/// tracker): it keeps each request's path and body and answers with a fixed reply.
/// </summary>
internal sealed class FormServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string reply;
    public readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();

    internal FormServer(string reply)
    {
        this.reply = reply;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        listener.BeginGetContext(Answer, null);
    }

    internal string Url { get; private set; }

    private void Answer(IAsyncResult result)
    {
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(result);
            listener.BeginGetContext(Answer, null);
        }
        catch (Exception)
        {
            return;
        }
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        {
            string body = reader.ReadToEnd();
            lock (Posts)
                Posts.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, body));
        }
        byte[] answer = Encoding.UTF8.GetBytes(reply);
        context.Response.OutputStream.Write(answer, 0, answer.Length);
        context.Response.Close();
    }

    // The text of a field of the multipart form a request posted.
    internal static string Field(string body, string name)
    {
        string start = "name=\"" + name + "\"";
        int at = body.IndexOf(start, StringComparison.Ordinal);
        if (at < 0)
            return null;
        at = body.IndexOf("\r\n\r\n", at, StringComparison.Ordinal) + 4;
        return body.Substring(at, body.IndexOf("\r\n--", at, StringComparison.Ordinal) - at);
    }

    public void Dispose()
    {
        listener.Close();
    }
}
