/*
 * Tutorial step that completes once the local hero's team becomes the latest capturer of the
 * chosen conquest point.
 */
using System;
using Assets._Client;
using Assets._Manager;
using UnityEngine;

public class ConquestBattleTutQuest : Quest
{
    public ConquestBattleTutQuest.ConquestCapture[] conquestCaptures;

    public ConquestPoint conquestForPlayer;
    [Multiline] public string message;

    public override QuestType QuestType
    {
        get
        {
            return QuestType.ConquestBattleTut;
        }
    }

    protected override void OnStartQuest()
    {
        this.conquestForPlayer.onLastCaptureTeamChange += this.OnConquestCapture;
    }

    private void OnConquestCapture(Team before, Team after)
    {
        // When the local hero's team captures the point, player input is switched off before the
        // quest completes.
        if (after == PlayerManager.instance.LocalHero.EntityTeam)
        {
            InputManager.instance.enabled = false;
            CompleteQuest();
        }
    }

    [Serializable]
    public class ConquestCapture
    {
        public int eastBots;

        public int westBots;

        public ConquestPoint conquestPoint;
    }
}
