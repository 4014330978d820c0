/*
 * Builds a client-side snapshot of a Photon room from a RoomInfo, copying its counts and open flag
 * and reading custom properties with a default for each missing key. Derived properties then
 * remove the local player and the reserved spectator slots from the raw counts. They also turn the
 * stored room state into flags for a running game, a reconnection wait and an ended game. A null
 * RoomInfo leaves every field at its default value.
 */
using Assets._Network.Photon.LoadbalancingApi;
using QuickgameData;
using UnityEngine;

namespace Assets._Network
{
    public class Room
    {

        /// <summary>
        /// Reserved spectator slots, always subtracted from the raw maximum in MaxPlayers, whether
        /// or not they are filled.
        /// </summary>
        public const byte MaxSpectators = 4;

        public string idName;
        public string displayName;

        private int playerCount; //player + spectators
        public int SpectatorCount;
        private int maxPlayers;
        public bool isOpen;
        public bool addBots;

        public string mapName;
        public long matchID;

        public RoomTag tag;

        public DraftType draft;
        private RoomState roomState;

        public MapType maptype;

        public GameMode mode;

        public string branch;

       public Room()
       { }

          public Room(RoomInfo info)
        {
            if (info == null)
                return;
            idName = info.Name;
            playerCount = info.PlayerCount;
            maxPlayers = info.MaxPlayers;
            isOpen = info.IsOpen;
            // A missing DisplayName falls back to the internal room name.
            displayName = info.CustomProperties["DisplayName"] != null ? (string)info.CustomProperties["DisplayName"] : idName;
            addBots = info.CustomProperties["AddBots"] != null ? (bool)info.CustomProperties["AddBots"] : false;

            // The value is stored boxed as a byte, so it is unboxed to byte before the enum cast;
            // if the key is absent the state is Waiting.
            roomState =   info.CustomProperties["RoomState"] != null ? (RoomState)(byte)info.CustomProperties["RoomState"]:RoomState.Waiting;
            mapName = info.CustomProperties["Map"] != null ? info.CustomProperties["Map"].ToString() : null;
            tag = (RoomTag)((byte)(info.CustomProperties["Tag"] ?? RoomTag.Public));



            // MapType is unboxed as int, unlike the byte-stored Tag, Draft and GameMode.
            maptype = (MapType)((int)(info.CustomProperties["MapType"] ?? ((int)MapType.Map3x3)));

            draft = (DraftType)((byte)(info.CustomProperties["Draft"] ?? DraftType.AllPick));


            mode = (GameMode)((byte)(info.CustomProperties["GameMode"] ?? GameMode.Classic));

            branch = (string)info.CustomProperties["Branch"] ?? "no property";
            SpectatorCount = info.CustomProperties["SpecCount"] != null ? (int)info.CustomProperties["SpecCount"] : 0;
            // MatchID may arrive boxed as either long or int, and unboxing to the wrong type
            // throws; the catch retries it as int. If the key is absent, the value is -1.
            try
            {
                matchID = info.CustomProperties["MatchID"] != null ? (long)info.CustomProperties["MatchID"] : -1;
            }
            catch
            {
                matchID = info.CustomProperties["MatchID"] != null ? (int)info.CustomProperties["MatchID"] : -1;
            }
        }

        public int PlayerCount // get player count without me and without spectators
        {
            get
            {
                // Example: a raw count of 6 with 2 spectators gives 6 - 1 - 2 = 3 other players.
                return playerCount - 1 - SpectatorCount;
            }
        }

        public int MaxPlayers
        {  // get max count without me and spectators
            get
            {
                // Example: a raw maximum of 10 gives 10 - 1 - 4 = 5 player slots.
                return maxPlayers - 1 - MaxSpectators;
            }
        }

        public bool isVisible
        {
            get {
                if (playerCount == 1) // if I'm only one, the room is automatically dead
                    return false;
                return true;
            }
        }

        public bool IsGameRunning {
            // Every state other than Waiting counts as running, including WaitingForReconnection
            // and GameHasEnded.
            get { return roomState != RoomState.Waiting; }
        }


        public bool ForReconnect
        {
            get
            { return roomState == RoomState.WaitingForReconnection; }

        }

        public bool GameHasEnded
        {
            get
            {
                return roomState == RoomState.GameHasEnded  ;
            }
        }


        public bool IsCoop
        {
            get {
                return tag == RoomTag.VersusAi ||
                       tag == RoomTag.Coop ||
                       tag == RoomTag.Quick; // update here the list of coop tags
            }
        }
        public override string ToString()
        {
           // Reports the derived counts from PlayerCount and MaxPlayers, not the raw ones.
           return "Room name: " + idName + ", visible name "+ displayName + ", players " + PlayerCount + ", max players " + MaxPlayers + ", spectators " + SpectatorCount + ", addBots " + addBots + ", map " + mapName + ", tag " + tag + ", roomState " + roomState + ", isOpen " + isOpen + ", mode " + mode + ", branch "+branch ;
        }

    }
}
