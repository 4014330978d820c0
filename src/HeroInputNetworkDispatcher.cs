using Assets._Manager;
using Assets._Network.Codes;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Collections;
using UnityEngine;
/// <summary>
/// Sends the hero's commands over the network and disconnects the local player after AFK_Timeout
/// seconds pass without one.
/// </summary>
public class HeroInputNetworkDispatcher : HeroInputDispatcher
{
    private const float AFK_Timeout = 40f;    // Normal Timeout for kicking out of game.
    private const float AFK_WarningTime = 30f;  // Start warning after 30 sec.
    private const float AFK_Check = 2.0f;     // Check every X second.

    float lastCommandSendTime;
    WaitForSeconds waitTimeSeconds;
    int lastWarningDisplayedTime;

    public override void Initialize()
    {
        base.Initialize();

        waitTimeSeconds = new WaitForSeconds(AFK_Check);

        if (hero != null)
        {
            StopCoroutine(CheckAFK());
            StartCoroutine(CheckAFK());
        }

        // Refresh skill will take more time than this...so lets just add some time here.
        lastCommandSendTime = Time.time + 25f;

        GameStateManager.instance.onStateChange += instance_onStateChange;
    }

    void OnEnable()
    {
        if (hero != null && hero.IsControlledByLocalInput)
        {
            StopCoroutine(CheckAFK());
            StartCoroutine(CheckAFK());
        }
    }

    void instance_onStateChange(GameStateType before, GameStateType after)
    {
        // fix to not get flagged as AFK in upgrade page and so we have time
        // to use the skill if we started with no skill points.
        if (after == GameStateType.PlayingGame)
            lastCommandSendTime = Time.time + 10f;   // 10 seconds extra.
    }

    protected override void SendCommand(Hashtable data)
    {
        // Keys 0 and 1 carry the hero id and the server time that HeroCommandExecutor reads. Any
        // sent command resets the AFK clock.
        data[(byte)0] = hero.Id;
        data[(byte)1] = NetworkManager.instance.ServerTimeInMilliSeconds;
        NetworkManager.instance.SendPlayerCommands(data);
        lastCommandSendTime = Time.time;
    }

    IEnumerator CheckAFK()
    {
        while (true)
        {
            yield return waitTimeSeconds;

            if (NetworkManager.instance.lobby.IsInRoom)
            {
                // With the last command 41 s ago the player is kicked. Between 30 s and 40 s the
                // countdown warning runs.
                if (Time.time - lastCommandSendTime > AFK_Timeout)
                {
                    if (NetworkManager.instance != null)
                    {
                        // Simulate that you disconnected to kick you from the game.
                        if(NetworkManager.instance.photonInstance != null)
                            NetworkManager.instance.photonInstance.Disconnect();
                        
                        NetworkManager.instance.FireDisconnectEvent(Errors.AFK);
                    }
                }
                else if (Time.time - lastCommandSendTime > AFK_WarningTime)
                {
                    // This loop runs every frame and updates the message only when the
                    // whole-second count changes. It breaks out while more than 10 s remain, which
                    // is also what happens once a new command resets the clock.
                    do
                    {
                        // The cast truncates, so 40 - 31.7 shows 8.
                        int toDisplay = (int)(AFK_Timeout - (Time.time - lastCommandSendTime));
                        if (toDisplay != lastWarningDisplayedTime)
                        {
                            if (toDisplay > 10f)
                                break;

                            // Show alert...

                            if (PersistentSingleton<GUIManager>.instance != null &&
                               PersistentSingleton<GUIManager>.instance.GameLayout != null)
                            {
                                PersistentSingleton<GUIManager>.instance.GameLayout.HUDQuickMessage.Show(1.5f,
                                    string.Format(LanguageManager.GetLocalizedString(LocalizationKey.POPUP_DISCONNECT_DUE_TO_INACTIVITY),
                                    toDisplay)
                                );
                            }

                            lastWarningDisplayedTime = toDisplay;
                        }
                        // The loop ends when the count reaches 0, near 40 s idle. The next 2 s
                        // check then sees the timeout and kicks.
                        yield return null;
                    }
                    while (lastWarningDisplayedTime > 0);

                    // Reset hud message. This will hide it...(if it's not already hidden).
                    lastWarningDisplayedTime = 0;
                }
            }
            else
            {
                // Update last command send time not to get flagged as AFK during lobby searching
                lastCommandSendTime = Time.time;
            }
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The check is there because the GameStateManager may already be gone during teardown.
        if (PersistentSingleton<GameStateManager>.instance != null)
            PersistentSingleton<GameStateManager>.instance.onStateChange -= instance_onStateChange;
    }
}
