/*
 * Game state for the tutorial. Entering the GUI starts the menu theme unless it is already playing
 * and switches to the tutorial menu. The logic methods only defer to the base, and the event hooks
 * do nothing. PlayerNameWasEntered is only stored here and is not read by this class.
 */
using Assets._Debug;
using _GUI._Daikon.Core;
using _GUI._Daikon.Menu;

public class TutorialState : GameState
{
    public TutorialState()
    {
    }

    public bool PlayerNameWasEntered { get; set; }

    public override void EnterLogic()
    {
        base.EnterLogic();
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();
        // Music that is already playing, such as the menu theme carried over from an earlier menu,
        // is left running.
        if (!AudioManager.instance.IsMusicPlaying(MusicAudioEventCode.MENU_THEME))
        {
            AudioManager.instance.PlayMusic(MusicAudioEventCode.MENU_THEME);
        }
        UITutorial tutorialUI = UIMenuManager.GoToMenu(UIMenuType.Tutorial) as UITutorial;
    }

    public override void ExitGUI()
    {
        base.ExitGUI();
    }

    protected override void RegisterLogicEvents()
    {
    }

    protected override void UnregisterLogicEvents()
    {
    }

    protected override void RegisterGUIEvents()
    {
    }

    protected override void UnregisterGUIEvents()
    {
    }
}
