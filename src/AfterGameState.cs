/*
 * Marks the end of a match. On entering, the multiplayer game master flags the room as ended, and
 * the GUI plays a victory or defeat sound and shows the score HUD. Leaving hides the popup.
 */
using UnityEngine;
using Assets._Manager;
using Assets.game;
using Assets._Client;

public class AfterGameState : GameState
{
    public AfterGameState() : base() { }

	public override void EnterLogic()
	{
		base.EnterLogic();

        // Only the game master of a multiplayer game writes the room state.
        if (Singleton<NetworkManager>.instance.isMultiplayer && NetworkManager.IsGameMaster)
            Singleton<NetworkManager>.instance.SetRoomProperty(QuickgameData.RoomState.ENDED, "RoomState");
    }

    public override void ExitLogic()
    {
        base.ExitLogic();
    }

    public override void EnterGUI()
    {
        base.EnterGUI();

        // Checks run in order: a winner equal to the local team, including when both are
        // Team.None, plays victory; any other winner except Team.None plays defeat; otherwise no
        // sound plays.
        if (Singleton<PlayerManager>.instance.LocalHeroTeam == Singleton<GameManager>.instance.Winner)
            Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.GAME_VICTORY);
        else if (Singleton<GameManager>.instance.Winner != Team.None)
            Singleton<AudioManager>.instance.PlayGUI(GUIAudioEventCode.GAME_DEFEAT);

        PersistentSingleton<GUIManager>.instance.GameLayout.HudScore.Show();
    }

    public override void ExitGUI()
    {
        base.ExitGUI();

        _GUI._Daikon.Popup.UIPopup.instance.Hide();
    }    
    
    protected override void RegisterLogicEvents()
    {}

    protected override void UnregisterLogicEvents()
    { }

    protected override void RegisterGUIEvents()
    { }

    protected override void UnregisterGUIEvents()
    { }

    void OnApplicationPause(bool pauseStatus)
    {
        // Leaves the room only when pausing, not when resuming, and only in multiplayer.
        if (Singleton<NetworkManager>.instance != null && Singleton<NetworkManager>.instance.isMultiplayer && pauseStatus)
            Singleton<NetworkManager>.instance.LeaveRoom();
    }
}
