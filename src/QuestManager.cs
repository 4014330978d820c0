/*
 * Keeps the scene's quests in step with the game. Each level load collects every Quest in the
 * scene, game start enables and starts them, and game end disables them. GetQuest finds the first
 * quest of a given type, and SendQuestEvent forwards events to subscribers of onQuestEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.game;
using Assets._Client;
using System.Linq;

public class QuestManager : Singleton<QuestManager>
{
    private List<Quest> quests;

    public System.Action<QuestEvent> onQuestEvent;

    private void Start()
    {
        GameManager.instance.onGameStartEvent += OnGameStart;
        GameManager.instance.onGameEndEvent += OnGameEnd;
    }

    protected override void OnDestroy()
    {
        if (GameManager.instance)
        {
            GameManager.instance.onGameStartEvent -= OnGameStart;
            GameManager.instance.onGameEndEvent -= OnGameEnd;
        }

        base.OnDestroy();
    }

    private void OnLevelWasLoaded(int level)
    {
        // Rebuilt from scratch on each load, so quests from the previous scene are dropped.
        quests = new List<Quest>();

        Quest[] _quests = FindObjectsOfType<Quest>();
        foreach (Quest q in _quests)
            quests.Add(q);
    }

    private void OnGameStart()
    {
        foreach (Quest q in quests)
        {
            // Destroyed Unity objects compare equal to null, so quests removed since the load are
            // skipped.
            if (q == null)
                continue;
            q.enabled = true;
            q.StartupQuest();
        }
    }

    private void OnGameEnd(Team t, float time)
    {
        foreach (Quest q in quests)
        {
            if (q == null)
                continue;
            q.enabled = false;
        }
    }

    public List<Quest> Quests
    {
        get { return quests; }
    }

    public T GetQuest<T>() where T : class
    {
        // Returns null when no listed quest is a T.
        return Quests.FirstOrDefault(q => q != null && q is T) as T;
    }

    public void SendQuestEvent(QuestEvent qEvent)
    {
        // Nothing is sent if no listener has subscribed to onQuestEvent.
        if (onQuestEvent != null)
            onQuestEvent(qEvent);
    }
}
