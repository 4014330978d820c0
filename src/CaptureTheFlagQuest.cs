/*
 * Runs a capture-the-flag match in one of two modes. In TakeFromEnemy each team steals the other's
 * flag and a neutral flag appears now and then; in TakeFromMiddle both teams race for a single
 * neutral flag. All state lives in a synced data bundle. The game master polls every
 * refreshInterval, finds heroes near flags, advances pickup progress and scores flags carried to a
 * team's drop point. Every client reacts through bundle change events: a completed pickup attaches
 * the flag and applies defence and speed debuffs to the carrier, and an owner reset to -1 drops
 * it. Reaching pointsLimit announces the winner and stops the polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._Client;
using Assets._Controllable._EntityPreferences;
using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using Assets.game;
using Assets.maps;
using QTree;
using UnityEngine;

public class CaptureTheFlagQuest : Quest
{
    /// <summary>
    /// Chooses which flags are checked for grabs and drops, and whether the neutral flag spawns at
    /// random.
    /// </summary>
    public CaptureTheFlagQuest.CaptureFlagMode mode;

    /// <summary>
    /// An East carrier scores when it comes within flagCaptureRadius of this point.
    /// </summary>
    public Transform eastTeamDropPoint;

    public Transform westTeamDropPoint;

    /// <summary>
    /// The East team's own flag, which only West heroes can grab in TakeFromEnemy.
    /// </summary>
    public CaptureTheFlagQuest.FlagData eastFlag;

    public CaptureTheFlagQuest.FlagData westFlag;

    public CaptureTheFlagQuest.FlagData neutralFlag;

    /// <summary>
    /// The first team whose count reaches this value wins.
    /// </summary>
    public int pointsLimit = 5;

    /// <summary>
    /// Seconds between polls, and also the time one pickup step stands for.
    /// </summary>
    public float refreshInterval = 1f;

    /// <summary>
    /// Used both to find heroes near a flag and to decide when a carrier has reached a drop point.
    /// </summary>
    public float flagCaptureRadius = 5f;

    /// <summary>
    /// Seconds a hero must stand at a flag to pick it up. Progress grows by refreshInterval /
    /// flagPickupTime per poll, which is 0.4 with the defaults.
    /// </summary>
    public float flagPickupTime = 2.5f;

    /// <summary>
    /// On the master, writing a value at or above pointsLimit pushes the bundle out at once and
    /// shows the East win. winnerMessageSend limits this to one announcement and ends both polling
    /// loops.
    /// </summary>
    [SerializeField]
    public int EastFlagsCount
    {
        get
        {
            return this.data.getInt(BundleProperty.EastFlagCaptureCount, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.EastFlagCaptureCount, value);
                if (value >= this.pointsLimit && !this.winnerMessageSend)
                {
                    BundleManager.instance.UpdateOrSendBundleDataNow();
                    this.winnerMessageSend = true;
                    GameManager.instance.ShowWinner(Team.East, -1, -1);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of EastFlagsCount for the West team.
    /// </summary>
    [SerializeField]
    public int WestFlagsCount
    {
        get
        {
            return this.data.getInt(BundleProperty.WestFlagCaptureCount, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.WestFlagCaptureCount, value);
                if (value >= this.pointsLimit && !this.winnerMessageSend)
                {
                    BundleManager.instance.UpdateOrSendBundleDataNow();
                    this.winnerMessageSend = true;
                    GameManager.instance.ShowWinner(Team.West, -1, -1);
                }
            }
        }
    }

    /// <summary>
    /// Owner of the East flag, with -1 meaning none; OnStartQuest replaces the getter's default of
    /// 0 with -1. Writing a new id resets progress to 0, and writing the same id again adds one
    /// pickup step. With the defaults the flag is taken on the third repeat, as progress goes 0.4,
    /// 0.8, 1.2.
    /// </summary>
    [SerializeField]
    public int EastFlagOwnerId
    {
        get
        {
            return this.data.getInt(BundleProperty.EastFlagOwner, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                if (this.EastFlagOwnerId != value)
                {
                    this.data.setInt(BundleProperty.EastFlagOwner, value);
                    this.EastFlagPickupProgress = 0f;
                }
                else
                {
                    this.EastFlagPickupProgress += this.refreshInterval / this.flagPickupTime;
                }
            }
        }
    }

    /// <summary>
    /// When this reaches 1, every client attaches the flag to the owner.
    /// </summary>
    [SerializeField]
    public float EastFlagPickupProgress
    {
        get
        {
            return this.data.getFloat(BundleProperty.EastFlagPickupProgress, 0f);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setFloat(BundleProperty.EastFlagPickupProgress, value);
            }
        }
    }

    /// <summary>
    /// Same rules as EastFlagOwnerId, applied to the West flag, which East heroes grab.
    /// </summary>
    [SerializeField]
    public int WestFlagOwnerId
    {
        get
        {
            return this.data.getInt(BundleProperty.WestFlagOwner, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                if (this.WestFlagOwnerId != value)
                {
                    this.data.setInt(BundleProperty.WestFlagOwner, value);
                    this.WestFlagPickupProgress = 0f;
                }
                else
                {
                    this.WestFlagPickupProgress += this.refreshInterval / this.flagPickupTime;
                }
            }
        }
    }

    [SerializeField]
    public float WestFlagPickupProgress
    {
        get
        {
            return this.data.getFloat(BundleProperty.WestFlagPickupProgress, 0f);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setFloat(BundleProperty.WestFlagPickupProgress, value);
            }
        }
    }

    /// <summary>
    /// Same rules as the other owner ids. In TakeFromEnemy, any change of owner, including drops
    /// and captures, also hides the neutral flag until RandomNeutralSpawn shows it again.
    /// </summary>
    [SerializeField]
    public int NeutralFlagOwnerId
    {
        get
        {
            return this.data.getInt(BundleProperty.NeutralFlagOwner, 0);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                if (this.NeutralFlagOwnerId != value)
                {
                    this.data.setInt(BundleProperty.NeutralFlagOwner, value);
                    this.NeutralFlagPickupProgress = 0f;
                    if (this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromEnemy)
                    {
                        this.IsNeutralFlagVisible = false;
                    }
                }
                else
                {
                    this.NeutralFlagPickupProgress += this.refreshInterval / this.flagPickupTime;
                }
            }
        }
    }

    [SerializeField]
    public float NeutralFlagPickupProgress
    {
        get
        {
            return this.data.getFloat(BundleProperty.NeutralFlagPickupProgress, 0f);
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setFloat(BundleProperty.NeutralFlagPickupProgress, value);
            }
        }
    }

    /// <summary>
    /// Stored as the int 1 or 0. Its change event shows or hides the neutral flag point.
    /// </summary>
    [SerializeField]
    public bool IsNeutralFlagVisible
    {
        get
        {
            return this.data.getInt(BundleProperty.NeutralFlagVisible, 0) == 1;
        }
        set
        {
            if (NetworkManager.IsGameMaster)
            {
                this.data.setInt(BundleProperty.NeutralFlagVisible, (!value) ? 0 : 1);
            }
        }
    }

    /// <summary>
    /// These are raised from bundle change events on every client. The grab events fire on every
    /// owner change, including drops to -1.
    /// </summary>
    public event Action onWestTeamFlagCapture;

    public event Action onEastTeamFlagCapture;

    public event Action onWestTeamFlagGrab;

    public event Action onEastTeamFlagGrab;

    public override QuestType QuestType
    {
        get
        {
            return QuestType.CaptureTheFlag;
        }
    }

    /// <summary>
    /// On maps of other modes no bundle is created and nothing is hooked, which is why OnDestroy
    /// checks for a null bundle.
    /// </summary>
    private void Start()
    {
        if (MapManager.instance.LastLoadedMap.gameMode != GameMode.CaptureTheFlag)
        {
            return;
        }
        this.data = BundleManager.NewBundle(0);
        this.data.addOnChangeEvent(BundleProperty.EastFlagCaptureCount, new DataBundle.OnChangeDelegate(this.OnFlagPointsChange));
        this.data.addOnChangeEvent(BundleProperty.WestFlagCaptureCount, new DataBundle.OnChangeDelegate(this.OnFlagPointsChange));
        this.data.addOnChangeEvent(BundleProperty.EastFlagOwner, new DataBundle.OnChangeDelegate(this.OnEastTeamFlagOwnerChange));
        this.data.addOnChangeEvent(BundleProperty.WestFlagOwner, new DataBundle.OnChangeDelegate(this.OnWestTeamFlagOwnerChange));
        this.data.addOnChangeEvent(BundleProperty.NeutralFlagOwner, new DataBundle.OnChangeDelegate(this.OnNeutralTeamFlagOwnerChange));
        this.data.addOnChangeEvent(BundleProperty.EastFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnEastFlagPickupProgressChange));
        this.data.addOnChangeEvent(BundleProperty.WestFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnWestFlagPickupProgressChange));
        this.data.addOnChangeEvent(BundleProperty.NeutralFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnNeutralFlagPickupProgressChange));
        this.data.addOnChangeEvent(BundleProperty.NeutralFlagVisible, new DataBundle.OnChangeDelegate(this.OnNeutralFlagVisibleChange));
    }

    /// <summary>
    /// Unhooks using fresh delegates, which match the ones added because they name the same
    /// instance methods.
    /// </summary>
    protected void OnDestroy()
    {
        if (this.data == null)
        {
            return;
        }
        this.data.delOnChangeEvent(BundleProperty.EastFlagCaptureCount, new DataBundle.OnChangeDelegate(this.OnFlagPointsChange));
        this.data.delOnChangeEvent(BundleProperty.WestFlagCaptureCount, new DataBundle.OnChangeDelegate(this.OnFlagPointsChange));
        this.data.delOnChangeEvent(BundleProperty.EastFlagOwner, new DataBundle.OnChangeDelegate(this.OnEastTeamFlagOwnerChange));
        this.data.delOnChangeEvent(BundleProperty.WestFlagOwner, new DataBundle.OnChangeDelegate(this.OnWestTeamFlagOwnerChange));
        this.data.delOnChangeEvent(BundleProperty.NeutralFlagOwner, new DataBundle.OnChangeDelegate(this.OnNeutralTeamFlagOwnerChange));
        this.data.delOnChangeEvent(BundleProperty.EastFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnEastFlagPickupProgressChange));
        this.data.delOnChangeEvent(BundleProperty.WestFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnWestFlagPickupProgressChange));
        this.data.delOnChangeEvent(BundleProperty.NeutralFlagPickupProgress, new DataBundle.OnChangeDelegate(this.OnNeutralFlagPickupProgressChange));
        this.data.delOnChangeEvent(BundleProperty.NeutralFlagVisible, new DataBundle.OnChangeDelegate(this.OnNeutralFlagVisibleChange));
    }

    /// <summary>
    /// On maps of other modes the component removes itself.
    /// </summary>
    protected override void OnStartQuest()
    {
        if (MapManager.instance.LastLoadedMap.gameMode != GameMode.CaptureTheFlag)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
        // Three debuffs are reused for every carrier; SetFlagEffect fills in their owner and
        // value.
        this.armorDebuff = new EntityBoost(0f, false, BoostType.Armor, 10000f, null, null, "FlagDebuff", 1, 1);
        this.mresistDebuff = new EntityBoost(0f, false, BoostType.MagicResist, 10000f, null, null, "FlagDebuff", 2, 1);
        this.mspeedDebuff = new EntityBoost(0f, false, BoostType.MSpeed, 10000f, null, null, "FlagDebuff", 3, 1);
        // Owners start at -1 so that the getter's default of 0 is not taken for a carrier. These
        // writes also reset pickup progress.
        if (NetworkManager.IsGameMaster)
        {
            this.EastFlagsCount = 0;
            this.WestFlagsCount = 0;
            this.EastFlagOwnerId = -1;
            this.WestFlagOwnerId = -1;
            this.NeutralFlagOwnerId = -1;
            base.StartCoroutine(this.RefreshQuest());
            if (this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromEnemy)
            {
                base.StartCoroutine(this.RandomNeutralSpawn());
            }
        }
    }

    /// <summary>
    /// The key tells which team's score changed.
    /// </summary>
    private void OnFlagPointsChange(BundleProperty key, object value, Type type)
    {
        if (key == BundleProperty.EastFlagCaptureCount && this.onEastTeamFlagCapture != null)
        {
            this.onEastTeamFlagCapture();
        }
        else if (this.onWestTeamFlagCapture != null)
        {
            this.onWestTeamFlagCapture();
        }
    }

    /// <summary>
    /// Reschedules itself by starting a new coroutine on each poll until a winner is announced.
    /// </summary>
    private IEnumerator RefreshQuest()
    {
        yield return new WaitForSeconds(this.refreshInterval);
        this.CheckGrab();
        this.CheckDrop();
        if (this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromEnemy)
        {
            this.CheckRandomNeutral();
        }
        if (!this.winnerMessageSend)
        {
            base.StartCoroutine(this.RefreshQuest());
        }
        yield break;
    }

    /// <summary>
    /// A flag keeps being searched while its pickup is below 1, so the holder's repeated writes
    /// keep adding progress; once the flag is carried, the search stops. In TakeFromMiddle the
    /// neutral flag is searched only while it has no local owner.
    /// </summary>
    private void CheckGrab()
    {
        if (this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromEnemy)
        {
            if (this.eastFlag.currentOwner == null || this.EastFlagPickupProgress < 1f)
            {
                // The East flag is taken by West heroes, and the West flag by East heroes.
                this.FindNUpdateOwnerForFlag(this.eastFlag, Team.West);
            }
            if (this.westFlag.currentOwner == null || this.WestFlagPickupProgress < 1f)
            {
                this.FindNUpdateOwnerForFlag(this.westFlag, Team.East);
            }
        }
        else if (this.neutralFlag.currentOwner == null)
        {
            this.FindNUpdateOwnerForFlag(this.neutralFlag, Team.Any);
        }
    }

    /// <summary>
    /// Acts on the first targetable hero near the flag that may grab it and either finds the flag
    /// free or already holds it. Heroes of captureTeam qualify, and so does any hero when
    /// captureTeam is Team.Any or the mode is TakeFromMiddle. If no hero qualifies, nothing is
    /// written, so progress neither grows nor resets.
    /// </summary>
    private void FindNUpdateOwnerForFlag(CaptureTheFlagQuest.FlagData flagToCapture, Team captureTeam)
    {
        // The search is a circle in the XZ plane around the flag point.
        List<Entity> list = QuadTreeFinder.FindCircle(flagToCapture.flagPoint.position.ToVec2XZ(), this.flagCaptureRadius);
        foreach (Entity entity in list)
        {
            if (entity.IsTargetable)
            {
                if (entity.EntityTeam == captureTeam || captureTeam == Team.Any || this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromMiddle)
                {
                    if (entity.IsHero)
                    {
                        if (flagToCapture.currentOwner == null || flagToCapture.currentOwner.Id == entity.Id)
                        {
                            bool flag = false;
                            // A captureTeam of East means the West flag is being grabbed, so the
                            // West owner id is written; the West case works the other way round.
                            if (captureTeam == Team.East)
                            {
                                if (this.WestFlagOwnerId != entity.Id)
                                {
                                    flag = true;
                                }
                                this.WestFlagOwnerId = entity.Id;
                            }
                            else if (captureTeam == Team.West)
                            {
                                if (this.EastFlagOwnerId != entity.Id)
                                {
                                    flag = true;
                                }
                                this.EastFlagOwnerId = entity.Id;
                            }
                            else
                            {
                                if (this.NeutralFlagOwnerId != entity.Id)
                                {
                                    flag = true;
                                }
                                this.NeutralFlagOwnerId = entity.Id;
                            }
                            // The death handler is hooked only for a new owner, and removing it
                            // first keeps it from being added twice.
                            if (flag)
                            {
                                entity.onStateChanged -= this.OnStateChange;
                                entity.onStateChanged += this.OnStateChange;
                            }
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One-shot: it unsubscribes when the carrier dies, and drops the flag it holds.
    /// </summary>
    private void OnStateChange(EntityState before, EntityState after, IEntityControllable entity)
    {
        if (after == EntityState.Dead)
        {
            entity.LocalEntity.onStateChanged -= this.OnStateChange;
            // An East hero's death frees only the West flag, and a West hero's death only the East
            // flag. The neutral flag is checked for either team.
            if (entity.EntityTeam == Team.East)
            {
                if (this.WestFlagOwnerId == entity.Id)
                {
                    this.WestFlagOwnerId = -1;
                }
            }
            else if (entity.EntityTeam == Team.West)
            {
                if (this.EastFlagOwnerId == entity.Id)
                {
                    this.EastFlagOwnerId = -1;
                }
            }
            if (this.NeutralFlagOwnerId == entity.Id)
            {
                this.NeutralFlagOwnerId = -1;
            }
        }
    }

    /// <summary>
    /// In TakeFromMiddle only the neutral flag can be carried.
    /// </summary>
    private void CheckDrop()
    {
        if (this.mode == CaptureTheFlagQuest.CaptureFlagMode.TakeFromEnemy)
        {
            this.CheckFlagDrop(this.eastFlag);
            this.CheckFlagDrop(this.westFlag);
            this.CheckFlagDrop(this.neutralFlag);
        }
        else
        {
            this.CheckFlagDrop(this.neutralFlag);
        }
    }

    private void CheckFlagDrop(CaptureTheFlagQuest.FlagData capturedFlag)
    {
        if (capturedFlag.currentOwner == null)
        {
            return;
        }
        // Carrying the flag back into the own team's drop point frees the flag and counts a
        // capture for the carrier's team.
        if (capturedFlag.currentOwner.EntityTeam == Team.East)
        {
            // The distance is measured in full 3D and compared squared, so a radius of 5 means
            // within 25 squared units.
            if ((this.eastTeamDropPoint.position - capturedFlag.currentOwner.Position).sqrMagnitude < this.flagCaptureRadius * this.flagCaptureRadius)
            {
                if (capturedFlag == this.westFlag)
                {
                    this.WestFlagOwnerId = -1;
                }
                else
                {
                    this.NeutralFlagOwnerId = -1;
                }
                // This score write may end the match.
                this.EastFlagsCount += 1;
            }
        }
        else if (capturedFlag.currentOwner.EntityTeam == Team.West)
        {
            if ((this.westTeamDropPoint.position - capturedFlag.currentOwner.Position).sqrMagnitude < this.flagCaptureRadius * this.flagCaptureRadius)
            {
                if (capturedFlag == this.eastFlag)
                {
                    this.EastFlagOwnerId = -1;
                }
                else
                {
                    this.NeutralFlagOwnerId = -1;
                }
                this.WestFlagsCount += 1;
            }
        }
    }

    /// <summary>
    /// The grab event fires for every owner change, including -1 on a drop.
    /// </summary>
    private void OnEastTeamFlagOwnerChange(BundleProperty key, object value, Type type)
    {
        if (this.onEastTeamFlagGrab != null)
        {
            this.onEastTeamFlagGrab();
        }
        int num = (int)value;
        this.OnFlagOwnerChange(this.eastFlag, num);
    }

    private void OnWestTeamFlagOwnerChange(BundleProperty key, object value, Type type)
    {
        if (this.onWestTeamFlagGrab != null)
        {
            this.onWestTeamFlagGrab();
        }
        int num = (int)value;
        this.OnFlagOwnerChange(this.westFlag, num);
    }

    private void OnNeutralTeamFlagOwnerChange(BundleProperty key, object value, Type type)
    {
        int num = (int)value;
        this.OnFlagOwnerChange(this.neutralFlag, num);
    }

    /// <summary>
    /// Only drops are handled here. A new owner receives the flag once pickup progress reaches 1.
    /// </summary>
    private void OnFlagOwnerChange(CaptureTheFlagQuest.FlagData flag, int ownerId)
    {
        if (ownerId == -1)
        {
            this.DropFlagEffect(flag);
        }
    }

    /// <summary>
    /// Returns the carried model to its point and hides it. Team flag points show again, while the
    /// neutral point stays under IsNeutralFlagVisible. The debuffs are removed from the last local
    /// carrier.
    /// </summary>
    private void DropFlagEffect(CaptureTheFlagQuest.FlagData flag)
    {
        Debug.Log(Time.time + "Drop");
        flag.flagToHold.parent = flag.flagPoint;
        flag.flagToHold.gameObject.SetActive(false);
        if (flag != this.neutralFlag)
        {
            flag.flagPoint.gameObject.SetActive(true);
        }
        if (flag.currentOwner != null)
        {
            flag.currentOwner.Controller.HandleRemoveEntityBoost(this.armorDebuff);
            flag.currentOwner.Controller.HandleRemoveEntityBoost(this.mresistDebuff);
            flag.currentOwner.Controller.HandleRemoveEntityBoost(this.mspeedDebuff);
        }
        flag.currentOwner = null;
    }

    /// <summary>
    /// Debuff example: an armor base of 40 gives -20, and a move speed base of 350 gives -122.5.
    /// Failures, such as an id that does not resolve to a Mover, are logged rather than thrown.
    /// </summary>
    private void SetFlagEffect(CaptureTheFlagQuest.FlagData flag, int ownerId)
    {
        try
        {
            Debug.Log(Time.time + "Drag");
            Mover mover = (Mover)EntityManager.instance.GetEntity(ownerId);
            flag.currentOwner = mover;
            flag.flagPoint.gameObject.SetActive(false);
            flag.flagToHold.gameObject.SetActive(true);
            flag.flagToHold.parent = mover.Trans;
            flag.flagToHold.position = mover.Position;
            flag.flagToHold.rotation = mover.Rotation;
            // The shared boosts are retargeted to this carrier before they are applied.
            this.armorDebuff.Owner = mover;
            this.mresistDebuff.Owner = mover;
            this.mspeedDebuff.Owner = mover;
            this.armorDebuff.val = -mover.ArmorBase * 0.5f;
            this.mresistDebuff.val = -mover.MagicResistanceBase * 0.5f;
            this.mspeedDebuff.val = -mover.MoveSpeedBaseValue * 0.35f;
            mover.Controller.HandleEntityBoost(this.armorDebuff);
            mover.Controller.HandleEntityBoost(this.mresistDebuff);
            mover.Controller.HandleEntityBoost(this.mspeedDebuff);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// East flag progress is shown to the West team, which is taking the flag. A reset to 0 also
    /// updates the bar.
    /// </summary>
    private void OnEastFlagPickupProgressChange(BundleProperty key, object value, Type type)
    {
        float num = (float)value;
        if (num >= 1f && this.EastFlagOwnerId != -1)
        {
            this.SetFlagEffect(this.eastFlag, this.EastFlagOwnerId);
        }
        this.ShowPickupProgressForTeam(Team.West, num);
    }

    private void OnWestFlagPickupProgressChange(BundleProperty key, object value, Type type)
    {
        float num = (float)value;
        if (num >= 1f && this.WestFlagOwnerId != -1)
        {
            this.SetFlagEffect(this.westFlag, this.WestFlagOwnerId);
        }
        this.ShowPickupProgressForTeam(Team.East, num);
    }

    /// <summary>
    /// Neutral progress is shown to the owner's team; with no owner, nothing is shown.
    /// </summary>
    private void OnNeutralFlagPickupProgressChange(BundleProperty key, object value, Type type)
    {
        float num = (float)value;
        if (num >= 1f && this.NeutralFlagOwnerId != -1)
        {
            this.SetFlagEffect(this.neutralFlag, this.NeutralFlagOwnerId);
        }
        if (this.NeutralFlagOwnerId != -1)
        {
            Entity entity = EntityManager.instance.GetEntity(this.NeutralFlagOwnerId);
            if (entity != null)
            {
                this.ShowPickupProgressForTeam(entity.EntityTeam, num);
            }
        }
    }

    private void ShowPickupProgressForTeam(Team team, float progress)
    {
        // GameLayout is tested with Unity's object truth check.
        if (GUIManager.instance.GameLayout && GUIManager.instance.GameLayout.HudConquest != null)
        {
            GUIManager.instance.GameLayout.HudConquest.SetProgress(team, progress, base.transform.position, team);
        }
    }

    /// <summary>
    /// Checks once a minute until a winner is announced. The neutral flag is shown when it has no
    /// local carrier, is hidden, and the random check passes.
    /// </summary>
    private IEnumerator RandomNeutralSpawn()
    {
        while (!this.winnerMessageSend)
        {
            yield return new WaitForSeconds(60f);
            if (this.neutralFlag.currentOwner == null && !this.IsNeutralFlagVisible && UnityEngine.Random.value < 30f)
            {
                this.IsNeutralFlagVisible = true;
            }
        }
        yield break;
    }

    private void OnNeutralFlagVisibleChange(BundleProperty key, object value, Type type)
    {
        bool active = (int)value == 1;
        this.neutralFlag.flagPoint.gameObject.SetActive(active);
    }

    /// <summary>
    /// Applies the same progress gate as CheckGrab to the neutral flag in TakeFromEnemy.
    /// </summary>
    private void CheckRandomNeutral()
    {
        if (this.neutralFlag.currentOwner == null || this.NeutralFlagPickupProgress < 1f)
        {
            this.FindNUpdateOwnerForFlag(this.neutralFlag, Team.Any);
        }
    }

    private IDataBundle data;

    /// <summary>
    /// Set once a team reaches pointsLimit. It stops both coroutines and any further announcement.
    /// </summary>
    private bool winnerMessageSend;

    private EntityBoost armorDebuff;

    private EntityBoost mspeedDebuff;

    private EntityBoost mresistDebuff;

    [Serializable]
    public class FlagData
    {
        /// <summary>
        /// Point where the flag rests, hidden while the flag is carried.
        /// </summary>
        public Transform flagPoint;

        /// <summary>
        /// Model shown on the holder. It is parented to the carrier while held and moved back under
        /// flagPoint when dropped.
        /// </summary>
        public Transform flagToHold;

        /// <summary>
        /// Set only locally by the change handlers; it is not stored in the bundle.
        /// </summary>
        [HideInInspector]
        public Mover currentOwner;
    }

    public enum CaptureFlagMode
    {
        TakeFromEnemy,
        TakeFromMiddle
    }
}
