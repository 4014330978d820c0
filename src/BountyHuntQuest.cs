/*
 * Runs a repeating bounty on jungle camps. On the game master, RefreshQuest picks a camp with
 * enough live units, stores it in a shared data bundle and subscribes to that camp's all-dead
 * event. OnAllSpawnsDead then pays the killer's team and clears the hunt flag. Every client reacts
 * to that flag through the bundle's change event, showing a start message or an end message for
 * the killer's team. The properties read the bundle on any peer but write to it only on the game
 * master.
 */
using System;
using System.Collections;
using _GUI._Daikon.HUD;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using UnityEngine;

/// <summary>
/// Reward for one stage of a team's bounty progress. teamGold is floored when paid, so 12.7 pays
/// 12.
/// </summary>
[Serializable]
public class QuestReward
{
    public float teamGold;

    public int teamExp;
}

public class BountyHuntQuest : Quest
{
    /// <summary>
    /// Candidate camps. RefreshQuest indexes this array modulo its length.
    /// </summary>
    public BountyHuntCamp[] bountyJungleCamps;

    /// <summary>
    /// Seconds between bounty rounds. A new round starts after this wait even if the current target
    /// camp still has live units.
    /// </summary>
    public float refreshTime;

    /// <summary>
    /// Indexed by a team's stage, which rises with each bounty that team claims and stops at the
    /// last entry, so this needs at least one element.
    /// </summary>
    public QuestReward[] rewards;

    /// <summary>
    /// Name of the first entity spawned at the target camp, used in the start message. Writes from
    /// non-master peers are dropped, as with every setter here.
    /// </summary>
    [SerializeField]
    private string SpawnName
    {
        get
        {
            return this.data.getValue<string>(BundleProperty.SpawnName, string.Empty);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setValue(BundleProperty.SpawnName, value);
            }
        }
    }

    /// <summary>
    /// Stored as the int 1 or 0. Its change event drives the start and stop messages on every
    /// client.
    /// </summary>
    [SerializeField]
    private bool IsBountyHuntOn
    {
        get
        {
            return this.data.getInt(BundleProperty.IsBountyHuntOn, 0) == 1;
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.IsBountyHuntOn, (!value) ? 0 : 1);
            }
        }
    }

    [SerializeField]
    private int TargetCamp
    {
        get
        {
            return this.data.getInt(BundleProperty.TargetCamp, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.TargetCamp, value);
            }
        }
    }

    /// <summary>
    /// This defaults to 0, so camp 0 is also skipped in the first round.
    /// </summary>
    private int LastTarget
    {
        get
        {
            return this.data.getInt(BundleProperty.LastTarget, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.LastTarget, value);
            }
        }
    }

    /// <summary>
    /// Index into rewards for the East team, advanced in OnAllSpawnsDead.
    /// </summary>
    private int EastTeamStage
    {
        get
        {
            return this.data.getInt(BundleProperty.EastTeamStage, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.EastTeamStage, value);
            }
        }
    }

    private int WestTeamStage
    {
        get
        {
            return this.data.getInt(BundleProperty.WestTeamStage, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.WestTeamStage, value);
            }
        }
    }

    [SerializeField]
    private float BountyStart
    {
        get
        {
            return this.data.getFloat(BundleProperty.BountyStart, -10000f);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setFloat(BundleProperty.BountyStart, value);
            }
        }
    }

    /// <summary>
    /// Id of whatever cleared the target camp. OnBountyHuntStop reads it to choose which team's
    /// message to show.
    /// </summary>
    private int BountyKiller
    {
        get
        {
            return this.data.getInt(BundleProperty.BountyKiller, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.BountyKiller, value);
            }
        }
    }

    public override QuestType QuestType
    {
        get
        {
            return QuestType.BountyHunting;
        }
    }

    /// <summary>
    /// The bundle must exist before OnStartQuest runs, because every property reads it.
    /// </summary>
    private void Start()
    {
        this.data = BundleManager.NewBundle(0);
        this.data.addOnChangeEvent(BundleProperty.IsBountyHuntOn, new DataBundle.OnChangeDelegate(this.OnIsBountyHuntOnChange));
    }

    /// <summary>
    /// Only the game master chooses targets. The HUD coroutine runs on every client.
    /// </summary>
    protected override void OnStartQuest()
    {
        if (NetworkManager.IsGameMaster)
        {
            base.StartCoroutine(this.RefreshQuest());
        }
        base.StartCoroutine(this.UpdateHUDProgress());
    }

    private IEnumerator UpdateHUDProgress()
    {
        while (this != null && GameStateManager.Current.Type == GameStateType.PlayingGame)
        {
            yield return new WaitForSeconds(1f);
        }
        yield break;
    }

    /// <summary>
    /// Seed example: with 4 camps and a server time of 10.7, (int)10.7 % 4 gives 2. If LastTarget
    /// is 2, or camp 2 has fewer than minAliveUnits alive, the loop tries 3 and then 0, rechecking
    /// every 0.1 seconds.
    /// </summary>
    private IEnumerator RefreshQuest()
    {
        // Detach from the previous round's camp so that clearing it later pays nothing.
        if (this.LastTarget < this.bountyJungleCamps.Length)
        {
            this.bountyJungleCamps[this.LastTarget].spawnerContainer.onAllSpawnsDead -= this.OnAllSpawnsDead;
        }
        this.TargetCamp = (int)Mathf.Abs(NetworkManager.instance.ServerTimeInSeconds) % this.bountyJungleCamps.Length;
        while (this.LastTarget == this.TargetCamp || this.bountyJungleCamps[this.TargetCamp].spawnerContainer.AliveSpawns < this.bountyJungleCamps[this.TargetCamp].minAliveUnits)
        {
            this.TargetCamp = (this.TargetCamp + 1) % this.bountyJungleCamps.Length;
            yield return new WaitForSeconds(0.1f);
        }
        this.LastTarget = this.TargetCamp;
        this.bountyJungleCamps[this.LastTarget].spawnerContainer.onAllSpawnsDead += this.OnAllSpawnsDead;
        // Relies on the camp's first spawner having spawned at least one entity.
        this.SpawnName = this.bountyJungleCamps[this.TargetCamp].spawnerContainer.spawners[0].SpawnedEntityList[0].EntityName;
        this.BountyStart = NetworkManager.instance.ServerTimeInSeconds;
        this.IsBountyHuntOn = true;
        // Each round ends by starting a fresh coroutine, which unhooks this camp before picking
        // the next one.
        yield return new WaitForSeconds(this.refreshTime);
        base.StartCoroutine(this.RefreshQuest());
        yield break;
    }

    private void OnIsBountyHuntOnChange(BundleProperty key, object value, Type type)
    {
        // The bundle hands over the stored value boxed, so it is unboxed as an int.
        if ((int)value == 1)
        {
            this.OnBountyHuntStart();
        }
        else
        {
            this.OnBountyHuntStop();
        }
    }

    private void OnBountyHuntStart()
    {
        PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f, "Bounty hunting for " + this.SpawnName + " started!");
    }

    private void OnBountyHuntStop()
    {
        IEntityControllable entity = EntityManager.instance.GetEntity(this.BountyKiller);
        PersistentSingleton<GUIManager>.instance.GameLayout.HUDGameMessage.AddMessage(entity.EntityTeam, GameMessageType.BOUNTY_HUNTING_END);
    }

    public void OnAllSpawnsDead(IAttackerControllable killer, SpawnerContainer spawnerContainer)
    {
        // Unhooking first means the reward is paid once per round.
        this.bountyJungleCamps[this.LastTarget].spawnerContainer.onAllSpawnsDead -= this.OnAllSpawnsDead;
        var enumerable = EntityManager.instance.GetEntitiesOfType(killer.EntityTeam, Assets._Controllable.BasicEntity.EType.Hero);
        // Each team keeps its own stage, so one team's bounties do not raise the other team's
        // payout.
        int teamStage = (killer.EntityTeam != Team.East) ? this.WestTeamStage : this.EastTeamStage;
        foreach (Entity entity in enumerable)
        {
            IHeroControllable heroControllable = (IHeroControllable)entity.Controller.Entity;
            heroControllable.Exp += this.rewards[teamStage].teamExp;
            // Cash and TotalCash both receive the same floored amount.
            heroControllable.Wallet.Cash += (int)Math.Floor((double)this.rewards[teamStage].teamGold);
            heroControllable.Wallet.TotalCash += (int)Math.Floor((double)this.rewards[teamStage].teamGold);
        }
        // Example: with three rewards, stage 2 becomes 3 and is clamped back to 2, so later
        // bounties keep paying the last entry.
        teamStage++;
        if (teamStage >= this.rewards.Length)
        {
            teamStage = this.rewards.Length - 1;
        }
        if (killer.EntityTeam == Team.East)
        {
            this.EastTeamStage = teamStage;
        }
        else
        {
            this.WestTeamStage = teamStage;
        }
        // The killer id is written before the flag is cleared so that the stop handler can look it
        // up.
        this.BountyKiller = killer.Id;
        this.IsBountyHuntOn = false;
    }

    /// <summary>
    /// Network-synced store for all of this quest's state.
    /// </summary>
    private IDataBundle data;
}
