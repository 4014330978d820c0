/*
 * Runs team deathmatch scoring. The game master listens for hero deaths and turns each
 * hero-on-hero kill into points for the opposing team. Both totals live in a shared data bundle,
 * and every client re-raises bundle changes as the two kill-point events. The match ends once,
 * either when a setter pushes a total to fragLimit or when ForceFinishGame runs out the clock;
 * winnerMessageSend stops the winner being shown twice. Start must have created the bundle before
 * the score properties are read or written.
 */
using System;
using System.Collections;

using Assets;
using Assets._Network.Codes;
using Assets._Controllable.BasicEntity;
using Assets._Client;
using UnityEngine;
using Assets.maps;

public class DeathMatchQuest : Quest
{
    /// <summary>
    /// Raised on every client when the bundle reports a changed total; handlers read the new value
    /// back from the properties.
    /// </summary>
    public event Action onWestTeamKillPointsGet;
    public event Action onEastTeamKillPointsGet;
    
    /// <summary>
    /// Created only in Start on DeathMatch maps, so it stays null in other modes.
    /// </summary>
    private IDataBundle data;

    /// <summary>
    /// Set once a winner is shown; later kills, limits and the timer then do nothing.
    /// </summary>
    private bool winnerMessageSend = false;

    /// <summary>
    /// A team wins when its total reaches this value or goes past it. With 30, a 2-point kill that
    /// takes a team from 29 to 31 still wins.
    /// </summary>
    public int fragLimit = 30;

    public float finishGameAfterTime = 600f;
    
    /// <summary>
    /// Victim of the most recent scoring death; its sender is flushed before the winner is
    /// announced.
    /// </summary>
    private IEntityControllable lastVictim;

    void Start()
    {
        if (Singleton<Assets.maps.MapManager>.instance.LastLoadedMap.gameMode != GameMode.DeathMatch)
        {
            return;
        }

        data = BundleManager.NewBundle(0);
        data.addOnChangeEvent(BundleProperty.EastTeamKillPoints, OnKillPointsChange);
        data.addOnChangeEvent(BundleProperty.WestTeamKillPoints, OnKillPointsChange);
    }

    /// <summary>
    /// Bundle callback for both totals. An EastTeamKillPoints key raises the east event, and any
    /// other key raises the west event.
    /// </summary>
    private void OnKillPointsChange(BundleProperty key, object value, Type type)
    {
        int val = (int)value;
        if (key == BundleProperty.EastTeamKillPoints && onEastTeamKillPointsGet != null)
        {
            onEastTeamKillPointsGet();
        }
        else if (onWestTeamKillPointsGet != null)
        {
            onWestTeamKillPointsGet();
        }
    }

    [SerializeField]
    public int EastTeamKillPointsCount
    {
        get
        {
            return data.getInt(BundleProperty.EastTeamKillPoints);
        }
        // Only the game master writes. On other clients the assignment, including the += in
        // OnHeroDeath, is dropped, and the value arrives through the bundle instead.
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                data.setInt(BundleProperty.EastTeamKillPoints, value);
                if (value >= fragLimit)
                {
                    SendWinnerMessage(Team.East);
                }
            }
        }
    }

    [SerializeField]
    public int WestTeamKillPointsCount
    {
        get
        {
            return data.getInt(BundleProperty.WestTeamKillPoints);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                data.setInt(BundleProperty.WestTeamKillPoints, value);
                if (value >= fragLimit)
                {
                    SendWinnerMessage(Team.West);
                }
            }
        }
    }

    /// <summary>
    /// Flushes the last victim's sender, then sends the bundle update at once, before ShowWinner
    /// runs.
    /// </summary>
    private void SendWinnerMessage(Team winnerTeam)
    {
        if (!winnerMessageSend)
        {
            if (lastVictim != null)
            {
                var sender = lastVictim.LocalEntity.Sender;
                if (sender != null)
                {
                    sender.Flush();
                }
            }
            BundleManager.instance.UpdateOrSendBundleDataNow();
            winnerMessageSend = true;
            Singleton<Assets.game.GameManager>.instance.ShowWinner(winnerTeam);
        }
    }

    protected override void OnStartQuest()
    {
        if (Singleton<Assets.maps.MapManager>.instance.LastLoadedMap.gameMode != GameMode.DeathMatch)
        {
            Destroy(this);
            return;
        }
        // Only heroes that exist when the quest starts get the death handler.
        if(NetworkManager.IsGameMaster){
            var heroes = EntityManager.instance.GetEntitiesOfType(Assets._Controllable.BasicEntity.EType.Hero);
            foreach(var hero in heroes)
            {
                hero.onDeath += OnHeroDeath;
            }
            StartCoroutine(ForceFinishGame());
        }
        
    }

    private IEnumerator ForceFinishGame()
    {
        // Waits out the remaining time. With finishGameAfterTime 600 and a GUI clock at 120, that
        // is 480 seconds. If the clock still reads below the limit afterwards, the check below
        // waits again.
        yield return new WaitForSeconds(finishGameAfterTime - Singleton<Assets.game.GameManager>.instance.GameCurrentGuiTime);
        if (finishGameAfterTime - Singleton<Assets.game.GameManager>.instance.GameCurrentGuiTime > 0)
        {
            yield return new WaitForSeconds(finishGameAfterTime - Singleton<Assets.game.GameManager>.instance.GameCurrentGuiTime);
        }
        if(!winnerMessageSend)
        {
            BundleManager.instance.UpdateOrSendBundleDataNow();
            winnerMessageSend = true;
            // The higher kill total wins. On a tie, East wins only if EastHealsCounter is below
            // WestHealsCounter; every other tie goes to West.
            if (WestTeamKillPointsCount > EastTeamKillPointsCount)
            {
                Singleton<Assets.game.GameManager>.instance.ShowWinner(Team.West);
            }
            else if (WestTeamKillPointsCount < EastTeamKillPointsCount || HealingTowerMasterController.EastHealsCounter < HealingTowerMasterController.WestHealsCounter)
            {
                Singleton<Assets.game.GameManager>.instance.ShowWinner(Team.East);
            }
            else
            {
                Singleton<Assets.game.GameManager>.instance.ShowWinner(Team.West);
            }
        }
    }

    private void OnHeroDeath(IEntityControllable entity)
    {
        if (winnerMessageSend)
        {
            return;
        }
        // A death scores only when the last killer is a hero and the victim is not manually
        // respawning.
        var killer = entity.ComputeLastKiller();
        if (killer != null && killer.EntityType == Assets._Controllable.BasicEntity.EType.Hero && !entity.IsManualRespawning)
        {
            var pointsToAdd = 1;
            var towers = EntityManager.instance.GetEntitiesOfType(entity.EntityTeam, Assets._Controllable.BasicEntity.EType.Tower);
            var anyKilled = false;
            // anyKilled turns true at the first tower of the victim's team that is not dead. The
            // kill is worth 2 when every such tower is dead or the team has none, and 1 otherwise.
            foreach (var tower in towers)
            {
                if (tower.State != Assets._Controllable.BasicEntity.EntityState.Dead)
                {
                    anyKilled = true;
                    break;
                }
            }
            if (!anyKilled)
            {
                pointsToAdd += 1;
            }
            lastVictim = entity;
            // Points go to the team opposite the victim.
            if (entity.EntityTeam == Team.East)
            {
                WestTeamKillPointsCount += pointsToAdd;
            }
            else
            {
                EastTeamKillPointsCount += pointsToAdd;
            }
        }
    }

    public override QuestType QuestType
    {
        get
        {
            return global::QuestType.DeathMatch;
        }
    }
}
