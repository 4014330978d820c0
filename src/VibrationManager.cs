/*
 * Vibrates the handheld device on game events according to a mode stored in PlayerPrefs. Start
 * loads the mode through the VibratingMode setter, which saves it and calls Refresh; Refresh runs
 * again on each players-unlocked event. Refresh binds the stun handler to the local hero unless
 * the mode is None, and binds the hit handler only for StunAndHit. Other code can call
 * TryHandheldVibrationFor to vibrate when the given entity is the local hero.
 */
using Assets._Controllable;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using Assets.game;
using UnityEngine;

public class VibrationManager:Singleton<VibrationManager>
{
    /// <summary>
    /// PlayerPrefs key; the mode is stored as its int value.
    /// </summary>
    public const string vibrationPrefsName = "VibrationMode";

    [SerializeField]
    private VibrationMode vibrationMode = VibrationMode.StunOnly;

    /// <summary>
    /// Set in Refresh once a local hero exists; until then TryHandheldVibrationFor does nothing.
    /// </summary>
    private Hero localHero;

	protected override void Awake()
	{
        base.Awake();
	}

    void Start()
    {
        ReloadSettingsFromPrefs();
        GameManager.instance.onPlayersUnlockedEvent += Refresh;
    }

    void OnDestroy()
    {
		if (GameManager.instance != null)
		{
			GameManager.instance.onPlayersUnlockedEvent -= Refresh;
		}
    }

    /// <summary>
    /// Each call keeps each handler subscribed at most once; Refresh runs from every mode change and from
    /// each unlock event.
    /// </summary>
    private void Refresh()
    {
        if (PlayerManager.instance.LocalHero != null)
        {
            // Explicit cast, so a local entity that is not a Hero throws InvalidCastException.
            localHero = (Hero)PlayerManager.instance.LocalHero.LocalEntity;

            if (vibrationMode != VibrationMode.None)
            {
                localHero.onBoostReceive -= OnBoostReceive;
                localHero.onBoostReceive += OnBoostReceive;
            }
            else
            {
                localHero.onBoostReceive -= OnBoostReceive;
            }

            if (vibrationMode == VibrationMode.StunAndHit)
            {
                localHero.Controller.onHandleHit -= OnHandleHit;
                localHero.Controller.onHandleHit += OnHandleHit;
            }
            else
            {
                localHero.Controller.onHandleHit -= OnHandleHit;
            }
        }
    }

    private void OnHandleHit(float dmg, IAttackerControllable attacker, Skill skill)
    {
        // The comparison is strict: a hit of exactly 10 damage does not vibrate, while 10.5 does.
        if (dmg > 10)
        {
            Vibrate();
        }
    }

    private void OnBoostReceive(Assets._Controllable.BasicEntity.IEntityControllable victim, Assets._Controllable._EntityPreferences.EntityBoost boost)
    {
        // Only stuns whose owner is on a different team than the local hero vibrate; stuns from
        // allies or the hero itself are ignored.
        if (boost.type == Assets._Controllable._EntityPreferences.BoostType.Stunned 
            && boost.Owner.EntityTeam != localHero.EntityTeam)
        {
            Vibrate();
        }
    }

    public VibrationMode VibratingMode
    {
        get { return vibrationMode; }
        set
        {
            vibrationMode = value;
            // Each assignment writes the preference at once, including the reload in Start, which
            // stores back the value it just read.
            PlayerPrefs.SetInt(vibrationPrefsName, (int)value);
            Refresh();
        }
    }

    public void ReloadSettingsFromPrefs()
    {
        // When the key is missing, StunOnly is used; the stored int is cast straight back to the
        // enum.
        this.VibratingMode = (VibrationMode)PlayerPrefs.GetInt(vibrationPrefsName, (int)VibrationMode.StunOnly);
    }

    public static void Vibrate()
    {
        Handheld.Vibrate();
    }

    public void TryHandheldVibrationFor(Entity entity)
    {
        // Matched by Id, so any Entity instance for the local hero counts.
        if (localHero != null && localHero.Id == entity.Id)
        {
            Vibrate();
        }
    }
}
