/*
 * A modal dialog for choosing what kind of game to start with friends: either a bot difficulty for
 * a cooperative game, or ranked versus public play. Show(DisplayType) opens it over a full-screen
 * shadow, re-checks the default options and resets the chosen room tag. The option click handlers
 * then overwrite that tag. Confirm passes the last tag to OnContinueClicked and closes the dialog;
 * Exit, and a game-with-friends start reported by XmppClient, close it without calling back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _GUI._Daikon.Core;
using Assets._Network;

public class UIFriendsGameTypeSelectDialog : UIElement
{
    public enum DisplayType
    {
        CoopDifficulty,
        IsRanked,
    }

    /// <summary>
    /// Set in Awake, so it refers to whichever instance woke last.
    /// </summary>
    public static UIFriendsGameTypeSelectDialog instance;
    public dfControl FullScreenShadow;
    public dfButton ExitButton;
    public dfPanel RankedPanel;
    public dfPanel BotDifficultyPanel;
    public dfButton ConfirmButton;

    public dfCheckbox DefaultRankGameType;
    public dfCheckbox DefaultCOOPGameType;

    public Action<QuickgameData.RoomTag> OnContinueClicked;
    /// <summary>
    /// Room tag handed to OnContinueClicked on confirm; SetupLayout resets it on each Show and the
    /// option handlers overwrite it.
    /// </summary>
    QuickgameData.RoomTag _roomTag = QuickgameData.RoomTag.Bot_EasyAI;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    protected override void Start()
    {
        base.Start();
        ExitButton.Click += OnExitButtonClick;
        ConfirmButton.Click += OnConfirmClick;
        // Removed again in OnDestroy, which first checks that the singleton still exists.
        PersistentSingleton<XmppClient>.instance.OnInitializeGameWithFriends += OnInitializeGameWithFriends;
    }

    public void OnDestroy()
    {
        if (PersistentSingleton<XmppClient>.instance != null)
            PersistentSingleton<XmppClient>.instance.OnInitializeGameWithFriends -= OnInitializeGameWithFriends;
    }

    void OnInitializeGameWithFriends(IEnumerable<MatchmakingFriend> obj)
    {
        // The game is starting, so the dialog closes without calling OnContinueClicked.
        Hide();
    }

    void OnConfirmClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        if (OnContinueClicked != null)
            OnContinueClicked(_roomTag);
        Hide();
    }

    void OnExitButtonClick(dfControl dfControl, dfMouseEventArgs mouseevent)
    {
        Hide();
    }

    public void Show(DisplayType windowType)
    {
        base.Show();
        // Both default checkboxes are re-checked and SetupLayout resets _roomTag, so a choice from
        // an earlier opening does not carry over.
        DefaultCOOPGameType.IsChecked = true;
        DefaultRankGameType.IsChecked = true;
        FullScreenShadow.Show();
        SetupLayout(windowType);
    }

    void SetupLayout(DisplayType windowType)
    {
        switch (windowType)
        {
            // Only one panel is visible at a time, and the tag matches that panel's default:
            // Bot_EasyAI here, Public for IsRanked.
            case DisplayType.CoopDifficulty:
                BotDifficultyPanel.Show();
                RankedPanel.Hide();
                _roomTag = QuickgameData.RoomTag.Bot_EasyAI;
                break;
            case DisplayType.IsRanked:
                RankedPanel.Show();
                BotDifficultyPanel.Hide();
                _roomTag = QuickgameData.RoomTag.Public;
                break;
        }
    }

    public override void Hide()
    {
        // The shadow is hidden here so that every path that closes the dialog also removes it.
        base.Hide();
        FullScreenShadow.Hide();
    }

    public void OnRankedClicked(dfControl control, dfMouseEventArgs mouseEvent)
    {
        _roomTag = QuickgameData.RoomTag.Ranked;
    }

    public void OnNonRankedClicked(dfControl control, dfMouseEventArgs mouseEvent)
    {
        _roomTag = QuickgameData.RoomTag.Public;
    }

    public void OnEasyCOOPClicked(dfControl control, dfMouseEventArgs mouseEvent)
    {
        _roomTag = QuickgameData.RoomTag.Bot_EasyAI;
    }

    public void OnNormalCOOPClicked(dfControl control, dfMouseEventArgs mouseEvent)
    {
        _roomTag = QuickgameData.RoomTag.Bot_NormalAI;
    }

    public void OnHardCOOPClicked(dfControl control, dfMouseEventArgs mouseEvent)
    {
        _roomTag = QuickgameData.RoomTag.Bot_HardAI;
    }
}
