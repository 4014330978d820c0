/*
 * Runs a shared respawn clock. On the game master, a coroutine polls every 0.1 s and derives the
 * seconds left in the current interval from the game's GUI time. When that value wraps around, it
 * revives dead heroes that are not respawning manually, then writes the countdown into a data
 * bundle. Each instance subscribes to that bundle property in Start and relays changes through
 * onRespawnTimeLeftChange. The static instance is set in Awake and cleared in OnDestroy, and
 * HUDPlayer reads it to show the shared countdown.
 */
using System;
using System.Collections;
using Assets._Controllable.BasicEntity;
using Assets._Network.Codes;
using UnityEngine;

public class SynchroRespawnQuest : Quest 
{
  public static SynchroRespawnQuest instance;

  /// <summary>
  /// Length of one respawn interval in seconds; both the countdown and the moments when dead heroes
  /// are revived derive from it.
  /// </summary>
  public float globalRespawnInterval = 10;

  public event Action<float> onRespawnTimeLeftChange; 
  
  private IDataBundle data;

  float lastTimeLeft;

  private void Awake()
  {
    instance = this;
  }

  private void OnDestroy()
  {
    instance = null;
  }

	private void Start ()
	{
    data = BundleManager.NewBundle(0);
    data.addOnChangeEvent(BundleProperty.GlobalRespawnTimeLeft, OnRespawnTimeLeftChange);

  }

  private void OnRespawnTimeLeftChange(BundleProperty key, object value, Type type)
  {
    if(onRespawnTimeLeftChange != null)
    {
      onRespawnTimeLeftChange((float)value);
    }
  }

  [SerializeField]
  public float GlobalRespawnTimeLeft
  {
    get { return data.getFloat(BundleProperty.GlobalRespawnTimeLeft); }
    // Writes are dropped on non-master clients, so only the game master's coroutine updates the
    // shared value.
    set
    {
      if (NetworkManager.IsGameMaster)
      {
        data.setFloat(BundleProperty.GlobalRespawnTimeLeft, value);
      }
    }
  }

  protected override void OnStartQuest()
  {
    if (NetworkManager.IsGameMaster)
    {
      StartCoroutine(RespawnCoroutine());
    }
  }



  private IEnumerator RespawnCoroutine()
  {

    lastTimeLeft = 0;

    while (GameStateManager.Current.Type == GameStateType.PlayingGame)
    {
      yield return new WaitForSeconds(0.1f);

      // Exceptions are logged so that one failing tick does not end the coroutine and stop later
      // respawns.
      try
      {
        // Example: a GUI time of 37 s with an interval of 10 gives 3.7 intervals, afterComma 0.7
        // and timeLeft 3, so the countdown falls toward 0 and jumps back near 10 when a new
        // interval begins.
        float intervals = Singleton<Assets.game.GameManager>.instance.GameCurrentGuiTime / globalRespawnInterval;
        float afterComma = intervals - Mathf.Floor(intervals);
      float timeLeft = globalRespawnInterval * (1.0f - afterComma);

        // A rise over the previous value means an interval boundary was crossed. Because
        // lastTimeLeft starts at 0, the first tick after the quest starts also counts as a
        // boundary.
        if (timeLeft > lastTimeLeft &&
            GameStateManager.Current.Type == GameStateType.PlayingGame)
      {

        var heroes = Singleton<EntityManager>.instance.GetEntitiesOfType(EType.Hero);
        foreach (Entity hero in heroes)
        {
          if (hero.State == EntityState.Dead && !hero.IsManualRespawning)
          {
            hero.Controller.Respawn(hero.SpawnPoint);
            hero.FixedPosition = HeightMap.CalcPositionWithHeight(hero.SpawnPoint);
          }
        }

        GlobalRespawnTimeLeft = 0;

      }
      else
      {
          GlobalRespawnTimeLeft = timeLeft;
      }
      lastTimeLeft = timeLeft;

      }
      catch (Exception e)
      {
        Debug.LogError(e);
      }
    }

  }

  public override QuestType QuestType
  {
    get { return QuestType.SynchroRespawn; }
  }
}
