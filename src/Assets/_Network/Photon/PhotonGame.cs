/*
 * Extends the Photon load-balancing client so that server responses, room events and connection
 * status changes become calls on the game's singleton managers. OnOperationResponse lets the base
 * client handle each response first. It then builds error text for failed authentication or
 * loopback game-server addresses, falls back from a failed random join to creating a room, and
 * forwards join and property results to NetworkManager. OnEvent resolves the sending player before
 * and after base processing, then dispatches on the event code to lobby, match, state-sync, debug
 * and ping handlers. OnStatusChanged reports lost connections only while a multiplayer session is
 * active.
 */
using Assets._Client;
using Assets._Controller;
using Assets._Debug;
using Assets._Manager;
using Assets.game;
using System;

namespace Assets._Network.Photon
{
  using System.Collections;
  using System.Linq;

  using Codes;

  using ExitGames.Client.Photon;
  using Debug = UnityEngine.Debug;

  using LoadbalancingApi;

  using Hashtable = ExitGames.Client.Photon.Hashtable;

  /// <summary>
  /// The room and its player list are held in currentPhotonRoom, which is shared with the base
  /// client and read by both overrides below.
  /// </summary>
  public class PhotonGame : LoadBalancingClient
  {
    public delegate void PlayerLeftJoinEventHandler(object sender, PlayerLeftJoinEventArgs e);
    /// <summary>
    /// PlayerLeftEvent is raised while the leaving player is still in the room's list, and
    /// PlayerLeftEventAfterLeft is raised after RemovePlayer, so subscribers pick whichever view of
    /// the room they need.
    /// </summary>
    public event PlayerLeftJoinEventHandler PlayerLeftEvent;
    public event PlayerLeftJoinEventHandler PlayerLeftEventAfterLeft;

    /// <summary>
    /// Raised only for remote, non-spectator players; spectator joins update a room property
    /// instead.
    /// </summary>
    public event PlayerLeftJoinEventHandler PlayerJoinEvent;

    /// <summary>
    /// Holds the most recent error text built in OnOperationResponse; later errors overwrite it and
    /// nothing here clears it.
    /// </summary>
    public string ErrorMessageToShow { get; set; }

#region Overwritten methods
        /// <summary>
        /// When the server sends no actor properties, the overload without a property table is
        /// used.
        /// </summary>
        protected internal override Player CreatePlayer(string actorName, int actorNumber, bool isLocal, Hashtable actorProperties)
        {
            if (actorProperties == null)
            {
                return new Player(actorName, actorNumber, isLocal);
            }
            return new Player(actorName, actorNumber, isLocal, actorProperties);
        }

    public override void OnOperationResponse(OperationResponse operationResponse)
    {
      // The base client handles the response before the checks below, so they read whatever state
      // it has set, such as GameServerAddress.
      base.OnOperationResponse(operationResponse);

      // this logic performs error checks based on operationResponse, so we can show error messages.
      switch (operationResponse.OperationCode)
      {
        case (byte)OperationCode.Authenticate:
          {
            // A response carries one return code, so at most one of the two authentication
            // messages is built.
            if (operationResponse.ReturnCode == (short)ErrorCode.InvalidAuthentication)
            {
              ErrorMessageToShow = string.Format("Authentication failed. Your AppId: {0}.\nMake sure to set the AppId in DemoGUI.cs by replacing \"<insert your app id here>\".\nResponse: {1}", this.AppId, operationResponse.ToStringFull());
              DebugReturn(DebugLevel.ERROR, ErrorMessageToShow);
            }
            // These codes mean the connection worked but the server did not accept the
            // authenticate operation.
            if (operationResponse.ReturnCode == (Int16)Photon.LoadbalancingApi.ErrorCode.InvalidOperationCode || operationResponse.ReturnCode == (Int16)Photon.LoadbalancingApi.ErrorCode.InternalServerError)
            {
              ErrorMessageToShow = string.Format("Authentication failed. You successfully connected but the server ({0}) but it doesn't know the 'authenticate'. Check if it runs the Loadblancing server-logic.\nResponse: {1}", this.MasterServerAddress, operationResponse.ToStringFull()); ;
              DebugReturn(DebugLevel.ERROR, ErrorMessageToShow);
            }
            break;
          }
        case (byte)OperationCode.CreateGame:
          {
            // A game-server address starting with the loopback prefix is only reachable from the
            // server's own machine, so it is reported as a likely server configuration error.
            if (!string.IsNullOrEmpty(this.GameServerAddress) && this.GameServerAddress.StartsWith("127.0.0.1"))
            {
              ErrorMessageToShow = string.Format("The master forwarded you to a gameserver with address: {0}.\nThat address points to 'this computer' anywhere. This might be a configuration error in the game server.", this.GameServerAddress);
              DebugReturn(DebugLevel.ERROR, ErrorMessageToShow);
            }
            break;
          }
        case (byte)OperationCode.Leave:
          {
            // Clearing the room makes OnEvent's player lookups yield null until another room is
            // joined.
            this.currentPhotonRoom = null;
            break;
          }
        case (byte)OperationCode.JoinRandomGame:
          {
            if (!string.IsNullOrEmpty(this.GameServerAddress) && this.GameServerAddress.StartsWith("127.0.0.1"))
            {
              ErrorMessageToShow = string.Format("The master forwarded you to a gameserver with address: {0}.\nThat address points to 'this computer' anywhere. This might be a configuration error in the game server.", this.GameServerAddress);
              DebugReturn(DebugLevel.ERROR, ErrorMessageToShow);
            }
            // Any non-Ok random join falls back to creating a room, so a player who finds no open
            // game starts one instead.
            if (operationResponse.ReturnCode != (int)ErrorCode.Ok)
            {
              this.OpCreateRoom(null, true, true, 2);
            }
            break;
          }
        default:
          break;
      }
      // This second switch runs after the first for every response, so a failed random join both
      // starts room creation above and may fire the events below.
      switch (operationResponse.OperationCode)
      {
        case (byte)OperationCode.CreateGame:
        case (byte)OperationCode.JoinRandomGame:
        case (byte)OperationCode.JoinGame:
          // Both room errors end the session through the disconnect event with a specific error
          // value.
          if (operationResponse.ReturnCode == (Int16)Photon.LoadbalancingApi.ErrorCode.GameIdAlreadyExists)
          {  // We tried to create game, but it is already taken
            Singleton<NetworkManager>.instance.FireDisconnectEvent(Errors.RoomNameTaken);
          }
          else if (operationResponse.ReturnCode == (Int16)Photon.LoadbalancingApi.ErrorCode.GameDoesNotExist)
          { // we tried to join into a room which doesn't exist anymore (happens sometimes if user join after room emptyed and deleted).
            Singleton<NetworkManager>.instance.FireDisconnectEvent(Errors.RoomDoesNotExist);
          }
          // Independent of the return code checks above, the room-join event fires whenever
          // parameter key 248 is present.
          if (operationResponse.Parameters.ContainsKey(248))
            Singleton<NetworkManager>.instance.FireRoomJoinEvent(operationResponse.ReturnCode, operationResponse.Parameters);

          break;

        case (byte)OperationCode.SetProperties:
          // Property results are forwarded for every return code, so the handler must check the
          // code itself.
          Singleton<NetworkManager>.instance.FireSetPropertiesEvent(operationResponse.ReturnCode, operationResponse.Parameters);
          break;

      }
    }

    public override void OnEvent(EventData photonEvent)
    {
      // Without an ActorNr parameter the sender stays -1, and the room lookup runs with that
      // value.
      int sender = -1;
      if (photonEvent.Parameters.ContainsKey((byte)ParameterCode.ActorNr)) sender = (int)photonEvent[(byte)ParameterCode.ActorNr];
      Player playerOfEvent = null;
      // The lookup is done before base.OnEvent and again after it only if the first found nothing,
      // so a player is resolved whether the base handling adds them to the room or changes the
      // room.
      if (this.currentPhotonRoom != null)
      {
        playerOfEvent = this.currentPhotonRoom.GetPlayer(sender);
      }

      base.OnEvent(photonEvent);
      if (playerOfEvent == null && this.currentPhotonRoom != null)
      {
        playerOfEvent = this.currentPhotonRoom.GetPlayer(sender);
      }

      switch (photonEvent.Code)
      {
        case EventCode.Join:
          // Join notices for the local player are skipped, by both the IsLocal flag and the ID
          // comparison, as is any join before LocalPlayer exists.
          if (LocalPlayer != null && playerOfEvent != null && !playerOfEvent.IsLocal && playerOfEvent.ID!=LocalPlayer.ID)
          {
            if (playerOfEvent.IsSpectator)
            {
              Debug.Log("Spectator " + playerOfEvent.Name + " joined the game.");
              
              if (NetworkManager.IsGameMaster)
              {
                //update room spectators count
                Singleton<NetworkManager>.instance.SetRoomProperty(new Room(this.currentPhotonRoom).SpectatorCount+1, "SpecCount");
              }
            }
            else
            {
              Debug.Log("Player " + playerOfEvent.Name + " joined the game.");
              if (PlayerJoinEvent != null) PlayerJoinEvent(this, new PlayerLeftJoinEventArgs(playerOfEvent));
            }
          }
          break;

        case EventCode.Leave:
          if (playerOfEvent != null)
          {
            // A departing master client ends the match unless results are already showing; the
            // break also skips the leave events and RemovePlayer below.
            if (playerOfEvent.IsMasterClient)
            {
              if (GameStateManager.Current.Type != GameStateType.AfterGame)
              {
                Debug.Log("Lost connection with Master Client! Game Over..");
                Singleton<NetworkManager>.instance.LeaveRoom();
                Singleton<NetworkManager>.instance.FireDisconnectEvent(Errors.RoomDoesNotExist);
                break;
              }
            }
            else
            {
              if (playerOfEvent.IsSpectator)
              {
                Debug.Log("Spectator " + playerOfEvent.Name + " left the game.");
                if (NetworkManager.IsGameMaster)
                {
                  //update room spectators count
                  Singleton<NetworkManager>.instance.SetRoomProperty(new Room(this.currentPhotonRoom).SpectatorCount - 1, "SpecCount");
                }
              } 
              else
              {
                Debug.Log("Player " + playerOfEvent.Name + " left the game.");
              }
              // Hero handover to AI is done only by the game master and only during play, so AI is
              // never started in the lobby or after the game.
              if (NetworkManager.IsGameMaster)
              {
                if (GameStateManager.Current.Type == GameStateType.PlayingGame)
                {
                  // A negative HeroID means the player has no hero to hand over.
                  if (playerOfEvent.HeroID >= 0)
                  {
                     // The leaving player is still in the room here, so a count above 1 means
                     // someone else shares the hero; with two players on hero 7 and one leaving,
                     // the count is 2 and AI is not started.
                     if (Singleton<NetworkManager>.instance.GetPlayersInRoom(false).Count(p => p.HeroID == playerOfEvent.HeroID)>1)
                     {
                      Debug.Log("Another player is controlling this unit, switching "+playerOfEvent.Name+" to AI canceled");
                     } else
                     {
                      Hero hero = Singleton<EntityManager>.instance.GetEntity(playerOfEvent.HeroID) as Hero;
                      if (hero != null)
                      {
                        Debug.Log("Switching " + hero.EntityName + " to AI");
                        (hero.Controller as HeroMasterController).RunAI();
                      }
                     }
                  } 
                }
              }
            }

            // Order matters: listeners on the first event still see the player in the room, while
            // those on the second see the room without them.
            if (PlayerLeftEvent!=null) PlayerLeftEvent(this, new PlayerLeftJoinEventArgs(playerOfEvent));
            this.currentPhotonRoom.RemovePlayer(playerOfEvent);
            if (PlayerLeftEventAfterLeft != null) PlayerLeftEventAfterLeft(this, new PlayerLeftJoinEventArgs(playerOfEvent));
          }
          break;
        // Event 1 carries bot player data for the lobby logic.
        case 1:
          Hashtable data = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          RoomLobbyLogic.ReceiveBotPlayerData(data);
          break;
        // Event 0 starts the game with the integer stored under key 2 of the data table.
        case 0:
          Hashtable startData = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          Singleton<NetworkManager>.instance.FireStartGameEvent((int)startData[(byte)2]);
          break;
        // Event 5 allows minions to spawn.
        case 5:
          Singleton<MinionManager>.instance.AllowSpawn();
          break;
        // Event 17 shows the winner: the team is read from key 4 as a byte, and the two values
        // under keys 72 and 71 are passed only when both are present, otherwise -1 is passed for
        // each.
        case 17:
          Hashtable resultData = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (playerOfEvent != null && resultData!=null)
          {
            if (resultData.ContainsKey((byte)72) && resultData.ContainsKey((byte)71))
            {
              Debug.LogWarning("received result "+(int)resultData[(byte)72]+"    "+(int)resultData[(byte)71]);
              Singleton<GameManager>.instance.ShowWinner((Team)(byte)resultData[(byte)4], (int)resultData[(byte)72], (int)resultData[(byte)71]);
            }
            else
            {
              Singleton<GameManager>.instance.ShowWinner((Team)(byte)resultData[(byte)4], -1, -1);
            }
          }
          break;
        // Event 6 finishes the game only when the sender resolved to a player in the room.
        case 6:
          if (playerOfEvent != null)
          {
            Singleton<GameManager>.instance.FinishGame();
          }
          break;
        case 4:
          // State packets are dropped entirely until the game reports it can receive data.
          if (!Singleton<GameManager>.instance.IsGameReadyToReceiveData) break;
          Hashtable parameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (playerOfEvent != null && parameters != null)
          {
            PropertiesPacket packet = new PropertiesPacket(parameters);
            // Only partial packets update connection statistics, using the packet's server time.
            if (!packet.ContainsAllEntities)
            {
              NetworkManager.connectionQuality.UpdateStats(packet.ServerTime);
            }

            // While reconnecting, partial packets are dropped until a full snapshot arrives,
            // because deltas cannot be applied without the full state.
            if (Singleton<NetworkManager>.instance.reconnecting)
            {
              if (!packet.ContainsAllEntities) break;
            }

            Singleton<NetworkManager>.instance.ProccesPropertiesPacket(packet);

            // The first full snapshot processed during a reconnect completes it for the local
            // hero.
            if (Singleton<NetworkManager>.instance.reconnecting)
            {
              if (packet.ContainsAllEntities)
              {
                Singleton<PlayerManager>.instance.OnLocalHeroReconnectSuccesfull();
              }
            }
          }
          break;
        case 13:
          Hashtable parametersControl = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          // Hero commands are executed only by a running headless master client and only when the
          // table has key 2.
          if (HeadlessMasterClient.IsRunning && parametersControl!=null && parametersControl.ContainsKey((byte)2))
          {
            Assets._Controller.Executor.HeroCommandExecutor.ExecuteCommands(parametersControl, playerOfEvent);
          }
          break;
        case 7:
          Hashtable syncToolParam = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (syncToolParam != null)
          {
            // Failures in sync tool commands are logged as warnings rather than thrown out of
            // OnEvent, so the remaining event handling is unaffected.
            try
            {
              Singleton<NetworkManager>.instance.ReceiveSyncToolCommand(syncToolParam, playerOfEvent.ID);
            } catch (Exception e)
            {
              UnityEngine.Debug.LogWarning(e);
            }
          }
          break;
        case 15:
          Hashtable queueParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (queueParameters != null)
          {
            try
            {
              // Queue data goes to BundleManager; any exception is logged as a warning.
              Singleton<BundleManager>.instance.UpdateQueues(queueParameters);
            } catch (Exception e)
            {
              UnityEngine.Debug.LogWarning(e);
            }
          }
          break;
        case 14:
          Hashtable debugParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (debugParameters != null)
          {
            // Key 1 names the target entity and key 2 holds the debug action as a byte.
            int entityID = (int)debugParameters[(byte)1];
            try
            {
              switch ((DebugAction)(byte)debugParameters[(byte)2])
              {
                case DebugAction.Cheat:
                  // Cheat commands arrive as a string array under key 3 and run against that
                  // entity's hero controller.
                  string[] cheatParams = (string[])debugParameters[(byte)3];
                  HeroMasterController _controller = Singleton<EntityManager>.instance.GetController(entityID) as HeroMasterController;
                  DebugManager.RunRemoteCommand(cheatParams, _controller);
                  break;
                case DebugAction.ConsoleLog:
                  IEntityController logController = Singleton<EntityManager>.instance.GetController(entityID);
                  // The cast to UnityEngine.Object makes the null check use Unity's equality,
                  // which also treats destroyed objects as null; only the client whose controller
                  // takes local input prints the text.
                  if ((UnityEngine.Object)logController != null && logController.IsLocalInput)
                  {
                    string logText = (string)debugParameters[(byte)4];
                    DebugConsole.Log("server: " + logText, DebugConsole.MessageType.OUTPUT);
                  }
                  break;
              }
            } catch (System.Exception e)
            {
              UnityEngine.Debug.LogWarning(e);
            }
          }
          break;
        case 8:
          Hashtable chatParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (chatParameters != null)
          {
            try
            {
              string msg = (string)chatParameters[(byte)1];
              string nick = (string)chatParameters[(byte)0];
            }
            catch (Exception e)
            {
              Debug.LogWarning(e);
            }
          }
          break;
        case 11:
          Hashtable sendchatParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (sendchatParameters != null)
          {
            try
            {
              string nick = (string)sendchatParameters[(byte)1];
              byte[] msg = (byte[])sendchatParameters[(byte)3];
            } catch (Exception e)
            {
              Debug.LogWarning(e);
            }
          }
          break;
        case 12:
          Hashtable otherParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          if (otherParameters != null)
          {
            try
            {
              string name = (string)otherParameters[(byte)1];
              int value = (int)otherParameters[(byte)4];
            } catch (Exception e)
            {
              Debug.LogWarning(e);
            }
          }
          break;
        case 2:
          try
          {
            // Every exception from room command processing, not only a missing instance, is logged
            // with the same short message.
            RoomLobbyLogic.instance.ProcessRoomCommands(photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable, playerOfEvent);
          } catch (Exception)
          {
            Debug.Log("roomlogic null");
          }
          break;
        case 10:
          Debug.Log("Player " + playerOfEvent.Name + " reconnect the game.");
          try
          {
            if (NetworkManager.IsGameMaster)
            {
              // On reconnect the game master resends the full state to that player, which is the
              // full snapshot the reconnecting client waits for.
              Singleton<NetworkManager>.instance.SendAllPropertiesToPlayer(playerOfEvent.ID);
              if (!playerOfEvent.IsSpectator)
              {
                // A returning non-spectator gets their hero back from the AI started when they
                // left.
                Hero reconnectedHero = Singleton<EntityManager>.instance.GetEntity(playerOfEvent.HeroID) as Hero;
                if (reconnectedHero)
                {
                  (reconnectedHero.Controller as HeroMasterController).StopAI();
                }
              }
            }
          } catch (Exception e)
          {
            Debug.LogError("Error reconnecting" + e.Message + e.StackTrace);
          }
          break;
        case 16:
          Hashtable pingParameters = photonEvent.Parameters[(byte)(ParameterCode.Data)] as Hashtable;
          // Pings are forwarded only when a PingTargetManager instance exists.
          if (pingParameters != null && Singleton<PingTargetManager>.instance != null)
          {
            Singleton<PingTargetManager>.instance.ReceivePing(pingParameters);
          }
          break;

      }
    }

    #endregion

    public override void DebugReturn(DebugLevel level, string message)
    {
      // Every message is echoed to the Unity console regardless of level before the base client
      // handles it.
      Debug.Log(message);
      base.DebugReturn(level, message);
    }

    public override void OnStatusChanged(StatusCode statusCode)
    {      
      base.OnStatusChanged(statusCode);

      // These five statuses all map to one NetworkError disconnect, and only in multiplayer; any
      // other status is left to the base client.
      switch (statusCode)
      {
        case StatusCode.ExceptionOnConnect:
        case StatusCode.Exception:
        case StatusCode.TimeoutDisconnect:
        case StatusCode.DisconnectByServer:
        case StatusCode.DisconnectByServerUserLimit:
          if (Singleton<NetworkManager>.instance.isMultiplayer)
          {
            Singleton<NetworkManager>.instance.FireDisconnectEvent(Errors.NetworkError);
          }
          break;
      }
    }
  }
}
