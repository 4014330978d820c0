// Stand-in for the Photon LoadBalancing API (the game's copy, namespace
// Assets._Network.Photon.LoadbalancingApi): the rooms listed in the lobby, the room the client is
// in (of the game's players, a type parameter here: the game's Player is its own code, built from
// src/) and the API's player, from which the game's Player derives. Written from the game's calls;
// see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExitGames.Client.Photon;

namespace Assets._Network.Photon.LoadbalancingApi
{
    /// <summary>
    /// A room as the lobby lists it: the server's own properties (byte keys of GamePropertyKey)
    /// become fields, the game's properties (string keys) stay in CustomProperties.
    /// </summary>
    public class RoomInfo
    {
        private readonly string name;
        private readonly Hashtable customProperties = new Hashtable();
        protected int playerCount;
        private byte maxPlayers;
        private bool isOpen = true;
        private bool isVisible = true;

        internal RoomInfo(string roomName, Hashtable properties)
        {
            name = roomName;
            CacheProperties(properties);
        }

        public string Name
        {
            get { return name; }
        }

        public int PlayerCount
        {
            get { return playerCount; }
        }

        public byte MaxPlayers
        {
            get { return maxPlayers; }
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }

        public bool IsVisible
        {
            get { return isVisible; }
        }

        public Hashtable CustomProperties
        {
            get { return customProperties; }
        }

        internal bool Removed { get; private set; }

        internal virtual int MasterClientId
        {
            get { return 0; }
        }

        internal virtual int SlaveMasterClientId
        {
            get { return 0; }
        }

        internal void CacheProperties(Hashtable properties)
        {
            if (properties == null)
            {
                return;
            }
            if (properties.ContainsKey(GamePropertyKey.Removed))
            {
                Removed = (bool)properties[GamePropertyKey.Removed];
            }
            if (properties.ContainsKey(GamePropertyKey.MaxPlayers))
            {
                maxPlayers = Convert.ToByte(properties[GamePropertyKey.MaxPlayers]);
            }
            if (properties.ContainsKey(GamePropertyKey.IsOpen))
            {
                isOpen = (bool)properties[GamePropertyKey.IsOpen];
            }
            if (properties.ContainsKey(GamePropertyKey.IsVisible))
            {
                isVisible = (bool)properties[GamePropertyKey.IsVisible];
            }
            if (properties.ContainsKey(GamePropertyKey.PlayerCount))
            {
                playerCount = Convert.ToInt32(properties[GamePropertyKey.PlayerCount]);
            }
            customProperties.MergeStringKeys(properties);
            customProperties.StripKeysWithNullValues();
        }
    }

    /// <summary>
    /// The room this client is in, with its players by actor number. The master client is the
    /// player with the lowest actor number, as on the server.
    /// </summary>
    public class PhotonRoom<TPlayer> : RoomInfo where TPlayer : PhotonPlayer
    {
        private readonly ILoadBalancingClient client;
        private readonly SortedDictionary<int, TPlayer> players = new SortedDictionary<int, TPlayer>();

        internal PhotonRoom(string roomName, Hashtable properties, ILoadBalancingClient client) : base(roomName, properties)
        {
            this.client = client;
        }

        /// <summary>
        /// Raised when the server passes on a change of a player's properties.
        /// </summary>
        public event Action PlayerPropertiesChanged;

        public List<TPlayer> PlayersList
        {
            get { return players.Values.ToList(); }
        }

        public new bool IsOpen
        {
            get { return base.IsOpen; }
            set { client.OpSetPropertiesOfRoom(new Hashtable { { GamePropertyKey.IsOpen, value } }); }
        }

        public new bool IsVisible
        {
            get { return base.IsVisible; }
            set { client.OpSetPropertiesOfRoom(new Hashtable { { GamePropertyKey.IsVisible, value } }); }
        }

        internal override int MasterClientId
        {
            get { return players.Count > 0 ? players.Keys.First() : 0; }
        }

        /// <summary>
        /// The player next in line to become master client.
        /// </summary>
        internal override int SlaveMasterClientId
        {
            get { return players.Count > 1 ? players.Keys.ElementAt(1) : 0; }
        }

        public TPlayer GetPlayer(int id)
        {
            TPlayer player;
            return players.TryGetValue(id, out player) ? player : null;
        }

        public void SetCustomProperties(Hashtable propertiesToSet)
        {
            client.OpSetPropertiesOfRoom(propertiesToSet);
        }

        public void RemovePlayer(TPlayer player)
        {
            if (player != null && GetPlayer(player.actorID) == player)
            {
                players.Remove(player.actorID);
                playerCount = players.Count;
                player.Room = null;
            }
        }

        internal void AddPlayer(TPlayer player)
        {
            player.LoadBalancingClient = client;
            player.Room = this;
            players[player.actorID] = player;
            playerCount = players.Count;
        }

        internal void OnPlayerPropertiesChanged()
        {
            if (PlayerPropertiesChanged != null)
            {
                PlayerPropertiesChanged();
            }
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendFormat("Room '{0}' {1}, {2}, {3}/{4} players, master {5}, properties {6}", Name, IsVisible ? "visible" : "hidden",
                IsOpen ? "open" : "closed", PlayerCount, MaxPlayers, MasterClientId, CustomProperties);
            foreach (TPlayer player in players.Values)
            {
                text.Append("\n  ").Append(player.actorID).Append(": ").Append(player);
            }
            return text.ToString();
        }
    }

    /// <summary>
    /// A player of the room: actor number, whether it is this client's own, and its properties.
    /// </summary>
    public class PhotonPlayer
    {
        internal int actorID;
        internal string name;
        private readonly bool isLocal;
        private readonly Hashtable customProperties = new Hashtable();

        protected PhotonPlayer(string name, int actorID, bool isLocal)
        {
            this.name = name;
            this.actorID = actorID;
            this.isLocal = isLocal;
        }

        protected PhotonPlayer(string name, int actorID, bool isLocal, Hashtable actorProperties) : this(name, actorID, isLocal)
        {
            CacheProperties(actorProperties);
        }

        public bool IsLocal
        {
            get { return isLocal; }
        }

        public ILoadBalancingClient LoadBalancingClient { get; internal set; }

        public Hashtable CustomProperties
        {
            get { return customProperties; }
        }

        /// <summary>
        /// What the player sends when it joins a room.
        /// </summary>
        public virtual Hashtable AllProperties
        {
            get
            {
                var allProperties = new Hashtable();
                allProperties.Merge(customProperties);
                allProperties[ActorProperties.PlayerName] = name;
                return allProperties;
            }
        }

        public bool IsMasterClient
        {
            get { return Room != null && Room.MasterClientId == actorID; }
        }

        public bool IsSlaveMasterClient
        {
            get { return Room != null && Room.SlaveMasterClientId == actorID; }
        }

        /// <summary>
        /// The room the player is in, while it is there.
        /// </summary>
        internal RoomInfo Room { get; set; }

        public virtual void CacheProperties(Hashtable properties)
        {
            customProperties.MergeStringKeys(properties);
            customProperties.StripKeysWithNullValues();
        }

        protected internal void ChangeLocalID(int newID)
        {
            actorID = newID;
        }
    }
}
