using System;
using System.Collections.Generic;
using _GUI._Daikon.Popup;
using Assets._GUI._Daikon.Menu.News;
using Assets.DFGUI.Scripts.Controls.Galmetec;
using UnityEngine;
using Xunit;

/// <summary>
/// The news roller of the main menu as its layout holds it: it fills its panel with the news tabs
/// and their buttons, and a tab opens its page in the browser (Application.OpenURL, logged here)
/// once the player confirms leaving the game.
/// </summary>
public class NewsTests : IDisposable
{
    private readonly List<string> log = new List<string>();

    public NewsTests()
    {
        PlayerLoop.Reset();
        Application.RegisterLogCallback((text, stack, type) => log.Add(text));
    }

    public void Dispose()
    {
        Application.RegisterLogCallback(null);
        PlayerLoop.Reset();
    }

    private static GameObject Prefab<T>(string name) where T : Component
    {
        GameObject prefab = PlayerLoop.CreatePrefab(name);
        prefab.AddComponent<T>();
        return prefab;
    }

    // The news menu's roller on its scroll panel, with the menu's other panels and the prefabs it
    // takes; the caller decides whether to hand it its content panel.
    private static dfNewsMenuRoller Roller()
    {
        var menu = new GameObject("NewsMenu").AddComponent<dfPanel>();
        dfScrollPanel panel = GuiScene.Child<dfScrollPanel>(menu, "Roller");
        dfNewsMenuRoller roller = panel.gameObject.AddComponent<dfNewsMenuRoller>();
        roller.ButtonsScrollPanel = GuiScene.Child<dfScrollPanel>(menu, "Buttons");
        roller.DotButtonsScrollPanel = GuiScene.Child<dfScrollPanel>(menu, "Dots");
        roller.GoLeftSprite = GuiScene.Child<dfSprite>(menu, "GoLeft");
        roller.GoRightSprite = GuiScene.Child<dfSprite>(menu, "GoRight");
        roller.NewsPrefab = Prefab<dfPanel>("NewsTab").AddComponent<NewsTab>();
        roller.NewsPrefab.Sprite = GuiScene.Child<dfTextureSprite>(roller.NewsPrefab);
        roller.NewsPrefab.NewsTitle = GuiScene.Child<dfLabel>(roller.NewsPrefab, "Title");
        roller.NewsPrefab.NewsDescription = GuiScene.Child<dfLabel>(roller.NewsPrefab, "Description");
        roller.NewsButtonPrefab = Prefab<dfButton>("NewsButton").AddComponent<NewsButton>();
        roller.NewsButtonPrefab.NewsButtonName = GuiScene.Child<dfLabel>(roller.NewsButtonPrefab);
        roller.NewsButtonPrefab.ButtonSprite = GuiScene.Child<dfTextureSprite>(roller.NewsButtonPrefab);
        roller.NewsDotButtonPrefab = Prefab<dfButton>("NewsDot").GetComponent<dfButton>();
        return roller;
    }

    [Fact]
    public void NewsTabOpensItsPageOnlyOnceTheVisitIsConfirmed()
    {
        UIPopup popup = GuiScene.Popup();
        dfNewsMenuRoller roller = Roller();
        roller.ScrollPanel = roller.GetComponent<dfScrollPanel>();
        PlayerLoop.RunFrame();
        Assert.Equal(3, roller.Panels.Count);
        // The first tab's dot holds the focus and its thumbnail keeps the highlight.
        Assert.True(roller.DotButtonsScrollPanel.Controls[0].HasFocus);
        Assert.Equal(dfButton.ButtonState.Focus, ((dfButton)roller.ButtonsScrollPanel.Controls[0]).State);

        NewsTab first = roller.Panels[0].GetComponent<NewsTab>();
        first.OnNewsClick(roller.Panels[0], null);
        Assert.Equal(UIPopup.PopupType.GO_TO_WEBPAGE, popup.CurrentPopupType);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonLeft));
        Assert.Contains("OpenURL: http://forums.studio.example/forums/120/", log);
        PlayerLoop.RunFrame();

        NewsTab second = roller.Panels[1].GetComponent<NewsTab>();
        second.OnNewsClick(roller.Panels[1], null);
        Assert.True(dfInputManager.ClickControl(popup.Dialog.buttonRight));
        Assert.False(popup.IsVisible);
        Assert.DoesNotContain(log, line => line.Contains("boardgame.example"));
        PlayerLoop.RunFrame();
    }

    // A roller left without its content panel reference takes the scroll panel it sits on.
    [Fact]
    public void RollerWithoutAPanelReferenceFillsTheScrollPanelItSitsOn()
    {
        dfNewsMenuRoller roller = Roller();
        PlayerLoop.RunFrame();

        Assert.Same(roller.GetComponent<dfScrollPanel>(), roller.ScrollPanel);
        Assert.Equal(3, roller.Panels.Count);
        Assert.NotNull(roller.Panels[0].GetComponent<NewsTab>());
    }
}
