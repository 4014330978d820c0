/*
 * Runs the ticket-capture mode. Each team starts with startTicketsCount tickets, kept in a shared
 * data bundle, and the game master subtracts from them. A hero death costs the victim's team
 * playerKilled tickets. Every conquestTicketsInterval seconds, each active point held by one team
 * costs the other team perConquestCaptured tickets. The first count to reach zero or below ends
 * the match in the other team's favour, once, guarded by winnerMessageSend. Every client re-raises
 * bundle changes as ticket-drop events, which in tutorial mode can also boost the local team.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets;
using Assets._Network.Codes;
using Assets._Client;
using Assets._Manager;

using UnityEngine;
using Assets.maps;

public class TicketCaptureQuest : Quest, ITestable
{
    /// <summary>
    /// Raised on every client when the bundle reports a changed count.
    /// </summary>
    public event Action OnWestTeamTicketDrop;
    public event Action OnEastTeamTicketDrop;

    /// <summary>
    /// Created only in Start on ConquestPoint maps; both count properties read and write through
    /// it.
    /// </summary>
    private IDataBundle data;

    private bool winnerMessageSend = false;

    public int startTicketsCount = 600;
    /// <summary>
    /// With the default 5 and one point held by East, West loses perConquestCaptured tickets every
    /// 5 seconds.
    /// </summary>
    public float conquestTicketsInterval = 5f; // sec.

    public TicketTeamCosts ticketCosts;

    public ConquestPoint[] conquestPoints;

    /// <summary>
    /// Ticket costs per event, filled in the inspector; RefreshQuest skips point costs while it is
    /// null.
    /// </summary>
    [Serializable]
    public class TicketTeamCosts
    {
        public int playerKilled = 2;
        public int perConquestCaptured = 3;
    }

    void Start()
    {
        if (Singleton<Assets.maps.MapManager>.instance.LastLoadedMap.gameMode != GameMode.ConquestPoint)
        {
            return;
        }

        data = BundleManager.NewBundle(0);
        data.addOnChangeEvent(BundleProperty.EastTicketsCount, OnTicketCountChange);
        data.addOnChangeEvent(BundleProperty.WestTicketsCount, OnTicketCountChange);
    }

    [SerializeField]
    public int EastTicketsCount
    {
        get
        {
            return data.getInt(BundleProperty.EastTicketsCount);
        }
        // Only the game master writes; elsewhere the write is dropped. The first write at or below
        // zero sends the bundle at once, then shows West as the winner.
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                data.setInt(BundleProperty.EastTicketsCount, value);
                if (value <= 0 && !winnerMessageSend)
                {
                    BundleManager.instance.UpdateOrSendBundleDataNow();
                    winnerMessageSend = true;
                    Singleton<Assets.game.GameManager>.instance.ShowWinner(Team.West);
                }
            }
        }
    }

    [SerializeField]
    public int WestTicketsCount
    {
        get
        {
            return data.getInt(BundleProperty.WestTicketsCount);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                data.setInt(BundleProperty.WestTicketsCount, value);
                if (value <= 0 && !winnerMessageSend)
                {
                    BundleManager.instance.UpdateOrSendBundleDataNow();
                    winnerMessageSend = true;
                    Singleton<Assets.game.GameManager>.instance.ShowWinner(Team.East);
                }
            }
        }
    }

    protected override void OnStartQuest()
    {
        if (Singleton<Assets.maps.MapManager>.instance.LastLoadedMap.gameMode != GameMode.ConquestPoint)
        {
            Destroy(this);
            return;
        }
        // Seeds both counts first, then subscribes to entity deaths and starts the point timer.
        if (NetworkManager.IsGameMaster)
        {
            EastTicketsCount = startTicketsCount;
            WestTicketsCount = startTicketsCount;

            EntityManager.instance.NotifyAboutDeathCallback += OnEntityKilled;

            StartCoroutine(RefreshQuest());
        }
    }

    /// <summary>
    /// Removes the bundle and death subscriptions, skipping each one whose source is missing.
    /// </summary>
    protected void OnDestroy()
    {
        if (data != null)
        {
            data.delOnChangeEvent(BundleProperty.EastTicketsCount, OnTicketCountChange);
            data.delOnChangeEvent(BundleProperty.WestTicketsCount, OnTicketCountChange);
        } 
        if(EntityManager.instance)
        {
            EntityManager.instance.NotifyAboutDeathCallback -= OnEntityKilled;
        }
    }

    /// <summary>
    /// Each run waits one interval, charges tickets, then starts a fresh copy of itself until a
    /// winner is set. A point counts only when it is active, its last capturing team still owns it,
    /// and that team is not None. Example: East holding two points takes West from 600 to 594 in
    /// one pass.
    /// </summary>
    private IEnumerator RefreshQuest()
    {
        yield return new WaitForSeconds(conquestTicketsInterval);

        foreach (ConquestPoint cp in conquestPoints)
        {
            if (cp.LastCaptureTeam == cp.CurrentTeamColor && cp.LastCaptureTeam != Assets._Client.Team.None && cp.Active)
            {
                if (cp.LastCaptureTeam == Team.East)
                {
                    if (ticketCosts != null)
                    {
                        WestTicketsCount -= ticketCosts.perConquestCaptured;
                    }
                }
                else
                {
                    if (ticketCosts != null)
                    {
                        EastTicketsCount -= ticketCosts.perConquestCaptured;
                    }
                }
            }
        }

        if (!winnerMessageSend)
        {
            StartCoroutine(RefreshQuest());
        }
    }

    /// <summary>
    /// Bundle callback for both counts. The east key raises the east event; any other key raises
    /// the west event and may apply the tutorial boosts.
    /// </summary>
    private void OnTicketCountChange(BundleProperty key, object value, Type type)
    {
        int val = (int)value;
        if (key == BundleProperty.EastTicketsCount && OnEastTeamTicketDrop != null)
        {
            OnEastTeamTicketDrop();
        }
        else if (OnWestTeamTicketDrop != null)
        {
            OnWestTeamTicketDrop();
            // Boosts apply only while East has more than 10 tickets more than West.
            if(TutorialManager.IsTutorialModeOn && (EastTicketsCount - WestTicketsCount) > 10)
            {
                Assets._Controllable._EntityPreferences.EntityBoost damageBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0,true,Assets._Controllable._EntityPreferences.BoostType.Attack,5,PlayerManager.instance.LocalHero);
                Assets._Controllable._EntityPreferences.EntityBoost magicArmorBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0.4f, true, Assets._Controllable._EntityPreferences.BoostType.MagicResist, 5, PlayerManager.instance.LocalHero);
                Assets._Controllable._EntityPreferences.EntityBoost armorBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0.2f, true, Assets._Controllable._EntityPreferences.BoostType.Armor, 5, PlayerManager.instance.LocalHero);
                // Speed grows by 0.01 per ticket of difference and is capped at 3. A gap of 50
                // gives 0.5; a gap of 400 would give 4 and is cut to 3.
                Assets._Controllable._EntityPreferences.EntityBoost movespeedBoost = new Assets._Controllable._EntityPreferences.EntityBoost(0.01f * (EastTicketsCount - WestTicketsCount), true, Assets._Controllable._EntityPreferences.BoostType.MSpeed, 5, PlayerManager.instance.LocalHero);
                movespeedBoost.val = Mathf.Min(movespeedBoost.val,3);
                foreach(IHeroControllable hero in PlayerManager.instance.LocalPlayerTeam)
                {
                    // The one damage boost object gets half of each hero's DamageBase just before
                    // it is handed to that hero.
                    damageBoost.val = hero.DamageBase * 0.5f;
                    hero.Controller.HandleEntityBoost(damageBoost);
                    hero.Controller.HandleEntityBoost(magicArmorBoost);
                    hero.Controller.HandleEntityBoost(armorBoost);
                    hero.Controller.HandleEntityBoost(movespeedBoost);

                }
            }
        }
    }
    
    /// <summary>
    /// Only hero deaths cost tickets, charged to the victim's own team, and nothing is charged once
    /// a winner is shown.
    /// </summary>
    void OnEntityKilled(Assets._Controllable.BasicEntity.IEntityControllable target, Assets._Controllable.BasicEntity.IAttackerControllable attacker, IEnumerable<Assets._Controllable.BasicEntity.HitInfo> assisters)
    {
        if (target.EntityType != Assets._Controllable.BasicEntity.EType.Hero || winnerMessageSend)
            return;
        
        if (target.EntityTeam == Assets._Client.Team.East)
        {
            EastTicketsCount -= ticketCosts.playerKilled;
        }
        else
        {
            WestTicketsCount -= ticketCosts.playerKilled;
        }
    }

    public override QuestType QuestType
    {
        get
        {
            return global::QuestType.TicketCapture;
        }
    }

    /// <summary>
    /// Tickets left for GameManager's winner: West's count when West won, and East's count
    /// otherwise, including when there is no winner.
    /// </summary>
    public int WinnerTicketsCount
    {
        get
        {
            return Singleton<Assets.game.GameManager>.instance.Winner == Team.West ? WestTicketsCount : EastTicketsCount;
        }
    }
    
    /// <summary>
    /// Logs an error for each null or repeated entry in conquestPoints; the list only tracks points
    /// already seen.
    /// </summary>
    public void TestMe()
    {
        List<ConquestPoint> cpl = new List<ConquestPoint>();
        foreach (var conquestPoint in conquestPoints)
        {
            if (conquestPoint == null)
                Debug.LogError("NULL in TicketCaptureQuest");
            else if(cpl.Contains(conquestPoint))
                Debug.LogError("TicketCaptureQuest: the same conquest was added multiple times");
            else
            	cpl.Add(conquestPoint);
        }
    }
}
