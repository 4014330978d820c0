using System;
using System.Collections.Generic;
using System.IO;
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

    // A content server serving the files under a new folder (path -> text), the host names the code
    // downloads from pointed at it.
    internal static ContentServer Content(Dictionary<string, string> files)
    {
        string folder = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N"));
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
