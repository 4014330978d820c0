/*
 * Decides which tutorials run and remembers which ones are done. Two fixed lists of Tutorial types
 * are instantiated by reflection, one on each game start and one a little after each level load. A
 * type is skipped when its name is in the done list or its Init returns false. The done list is a
 * ';'-separated string of type names kept in PlayerPrefs under playerPrefName; tutorials finished
 * with dontShowAgain are appended to it, and on quit so are all unfinished game-start tutorials.
 * Start must run before the reinit methods, since it builds the type lists and subscribes to the
 * game events.
 */
using System;
using System.Collections.Generic;
using _GUI._Daikon.Popup;
using _GUI._Daikon.Menu.Profile;
using UnityEngine;
using System.Collections;

public class TutorialManager : Singleton<TutorialManager>
{
    public const string playerPrefName = "TutorialDoneList";
    public static bool IsTutorialModeOn = false;

    public Transform tutorialGroundCircle;
    public Transform tutorialCpSelect;
    public Transform killingLightning;

    private List<Type> tutorialOnGameStartClasses;
    private List<Type> tutorialOnLevelLoadClasses;
    private List<Tutorial> currentLevelLoadTutorials;
    private List<Tutorial> currentGameStartTutorials;
    /// <summary>
    /// Names of finished tutorial types, each followed by ';'.
    /// </summary>
    public string tutorialDoneList = ";";

    Assets._Tutorial.TutorialBotsDifficultySetter tutorialBotsDifficultySetter;

    private TutorialSteps tutorialSteps;

    /// <summary>
    /// Created on first access from the popup's prefab and parented under this manager, so later
    /// reads reuse the same instance.
    /// </summary>
    public TutorialSteps TutorialSteps
    {
        get
        {
            if (tutorialSteps == null)
            {
                GameObject obj = Instantiate(UITutorialPopup.instance.TutorialStepsPrefab) as GameObject;
                obj.transform.parent = transform;
                tutorialSteps = obj.GetComponent<TutorialSteps>();
            }
            return tutorialSteps;
        }
        private set
        {
            tutorialSteps = value;
        }
    }

    void Start()
    {
        currentLevelLoadTutorials = new List<Tutorial>();
        currentGameStartTutorials = new List<Tutorial>();

        tutorialDoneList = PlayerPrefs.GetString(playerPrefName, ";");

        tutorialOnGameStartClasses = new List<Type>();
        tutorialOnGameStartClasses.Add(typeof(TutorialOnGameStartDM));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnGameStart));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnGameUnlock));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnSkillUpgrade));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnTooltipSkillHide));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnNearConquest));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnAfterConquesting));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnTooltipPointsHide));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnNearEnemy));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnBattleEnd));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnDeath));
        tutorialOnGameStartClasses.Add(typeof(TutorialInGameShopBuy));
        tutorialOnGameStartClasses.Add(typeof(TutorialPowerUps));
        tutorialOnGameStartClasses.Add(typeof(TutorialOnGameEnd));


        Assets.game.GameManager.instance.onGameStartEvent += OnGameStart;
        Assets.game.GameManager.instance.onGameQuit += OnGameQuit;

        tutorialOnLevelLoadClasses = new List<Type>();
        tutorialOnLevelLoadClasses.Add(typeof(TutorialCharacterSkills));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialCharacterProfile));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialCharacterInventory));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialCharacterProfileSelection));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialRoomLobby));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialRewardScreen));
        tutorialOnLevelLoadClasses.Add(typeof(TutorialAvatarRankUp));

        AddTutorialBotsDifficultySetter();
    }

    private void AddTutorialBotsDifficultySetter()
    { // problems with inititialization tutirial bot difficulty in ReinitOnGameStart. to times called ReinitOnLevelLoad and ReinitOnGameStart
        tutorialBotsDifficultySetter = gameObject.AddComponent<Assets._Tutorial.TutorialBotsDifficultySetter>().Initialize();
    }

    /// <summary>
    /// Returns early until Start has built the type lists. Outside a game the game-start tutorials
    /// are dropped as well, while the level-load tutorials are rebuilt on every call.
    /// </summary>
    private void ReinitOnLevelLoad()
    {
        if (tutorialOnLevelLoadClasses == null)
            return;

        if (GameStateManager.Current.IsOutGame)
            currentGameStartTutorials = new List<Tutorial>();

        currentLevelLoadTutorials = new List<Tutorial>();
        foreach (var type in tutorialOnLevelLoadClasses)
        {
            InitTut(type, false);
        }
    }

    private void ReinitOnGameStart()
    {
        currentGameStartTutorials = new List<Tutorial>();
        foreach (var type in tutorialOnGameStartClasses)
        {
            InitTut(type, true);
        }
    }

    void InitTut(Type tutType, bool onGameStart)
    {
        // The full type name is what gets stored and checked: with a stored list
        // ";TutorialOnDeath;" the search for ";TutorialOnDeath;" in ";;TutorialOnDeath;" succeeds
        // and the type is skipped.
        string tutName = tutType.ToString();
        // The name is matched between ';' delimiters, so only an exact finished type name
        // counts as done.
        if ((";" + tutorialDoneList).Contains(";" + tutName + ";"))
            return;

        // Each type needs a parameterless constructor for Activator.CreateInstance. A tutorial
        // whose Init returns false is discarded and gets no finish handler.
        Tutorial tutorial = (Tutorial) Activator.CreateInstance(tutType);
        if (tutorial.Init() == false)
            return;

        tutorial.onTutorialFinish += OnTutorialFinish;

        if (onGameStart)
            currentGameStartTutorials.Add(tutorial);
        else
            currentLevelLoadTutorials.Add(tutorial);
    }

    /// <summary>
    /// Removes the tutorial from both lists whether or not it is remembered as done.
    /// </summary>
    void OnTutorialFinish(Tutorial tut, bool dontShowAgain)
    {
        if (dontShowAgain)
        {
            // Reloads the stored list before appending, so the new entry is added to the saved
            // string and duplicates are avoided.
            tutorialDoneList = PlayerPrefs.GetString(playerPrefName, ";");
            if (!(";" + tutorialDoneList).Contains(";" + tut.GetType().ToString() + ";"))
            {
                tutorialDoneList += tut.GetType().ToString() + ";";
                PlayerPrefs.SetString(playerPrefName, tutorialDoneList);
            }
        }
        currentLevelLoadTutorials.Remove(tut);
        currentGameStartTutorials.Remove(tut);
    }
	
    void OnLevelWasLoaded(int level)
    {
        StartCoroutine(ReinitOnLoadCoroutine());
    }
    
    /// <summary>
    /// Waits one second and then up to 15 more seconds for UIProfileMenu to exist, checking at each
    /// end of frame; the reinit runs even if the menu never appears.
    /// </summary>
    IEnumerator ReinitOnLoadCoroutine()
    {
        yield return new WaitForSeconds(1);
        float startTime = Time.time;

        while(UIProfileMenu.instance == null && startTime + 15 > Time.time)
            yield return new WaitForEndOfFrame();

        ReinitOnLevelLoad();
    }

    void OnGameStart()
    {
        ReinitOnGameStart();
    }

    public List<Tutorial> CurrentLevelLoadTutorials
    {
        get { return currentLevelLoadTutorials; }
    }

    public List<Tutorial> CurrentGameStartTutorials
    {
        get { return currentGameStartTutorials; }
    }

    protected override void OnDestroy()
    {
        if(Assets.game.GameManager.instance != null)
        {
            Assets.game.GameManager.instance.onGameStartEvent -= OnGameStart;
            Assets.game.GameManager.instance.onGameQuit -= OnGameQuit;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Searches the game-start tutorials before the level-load ones and matches the exact type
    /// only, not subclasses.
    /// </summary>
    public Tutorial GetTutorial(Type tutorialType)
    {
        foreach (Tutorial tutorial in currentGameStartTutorials)
        {
            if (tutorial.GetType() == tutorialType)
                return tutorial;
        }
        foreach (Tutorial tutorial in currentLevelLoadTutorials)
        {
            if (tutorial.GetType() == tutorialType)
                return tutorial;
        }

        return null;
    }

    /// <summary>
    /// Empties only the in-memory list, so every tutorial can start again; the PlayerPrefs value is
    /// untouched until a tutorial is next recorded as done.
    /// </summary>
    public void ClearAndEnableTutorialMode()
    {
        TutorialManager.IsTutorialModeOn = true;
        tutorialDoneList = String.Empty;
    }

    void OnGameQuit()
    {
        MarkOnGameTutorialAsDone();
        Time.timeScale = 1; // else resume could fall
    }

    void MarkOnGameTutorialAsDone()
    {
        // Loops over a separate list built by FindAll, so changes to currentGameStartTutorials
        // during ForceFinish don't disturb the loop. Unlike OnTutorialFinish, the duplicate check
        // here uses the in-memory list.
        List<Tutorial> unfinished = currentGameStartTutorials.FindAll(a => !a.IsTutorialFinished);
        foreach (Tutorial tut in unfinished)
        {
            tut.ForceFinish();

            if (!(";" + tutorialDoneList).Contains(";" + tut.GetType().ToString() + ";"))
            {
                tutorialDoneList += tut.GetType().ToString() + ";";
                PlayerPrefs.SetString(playerPrefName, tutorialDoneList);
            }
        }
    }
}
