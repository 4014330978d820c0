/*
 * Keeps a network player's lobby and match state in a local PlayerInfo object and syncs it through
 * Photon actor properties keyed by PowerPlantProperty byte ids. Each property setter writes to
 * playerinfo and then calls SetProperty. SetProperty queues the change and, unless manualSending
 * is on, sends it right away, but only for the local player while the client is Joined. Incoming
 * properties come through CacheProperties. Remote players take the received values. The local
 * player instead re-sends its own value when a received one differs. AllProperties builds the full
 * outgoing table from playerinfo.
 */
using System;

using ExitGames.Client.Photon;


using Assets._Skins;
using Assets._Client;

using Assets._Network.Matchmaking;


namespace Assets._Network.Photon
{
    using _Network.Photon.LoadbalancingApi;
    using ExitGames.Client.Photon;

    using Hashtable = ExitGames.Client.Photon.Hashtable;

    public class Player : LoadbalancingApi.PhotonPlayer, IPlayer
    {
        /// <summary>
        /// Changed properties waiting to be sent, keyed by byte property id. It is null when
        /// nothing is pending. SetProperty creates it lazily, and SendCachedManualyProperties sets
        /// it back to null.
        /// </summary>
        private Hashtable propertiesToSend;
        /// <summary>
        /// While true, SetProperty only queues values, so several setters can be batched into one
        /// send. SendCachedManualyProperties resets this to false, so it has to be set again for
        /// each batch.
        /// </summary>
        public bool manualSending = false;

        /// <summary>
        /// Backing store that every getter reads. Nothing is read from the network on access.
        /// </summary>
        public PlayerInfo playerinfo = new PlayerInfo();

        /// <summary>
        /// Name and ID are written straight into playerinfo rather than through the setters, so
        /// constructing a player sends nothing. HeroParams gets a default so it is non-null right
        /// after construction.
        /// </summary>
        protected internal Player(string name, int actorID, bool isLocal)
          : base(name, actorID, isLocal)
        {
            playerinfo.Name = name;
            playerinfo.ID = actorID;
            if (playerinfo.HeroParams == null)
            {
                playerinfo.HeroParams = new HeroParams();
            }
        }

        /// <summary>
        /// Same initialisation as the other constructor. The initial property table goes only to
        /// the base constructor.
        /// </summary>
        protected internal Player(string name, int actorID, bool isLocal, Hashtable playerProperties)
          : base(name, actorID, isLocal, playerProperties)
        {
            playerinfo.Name = name;
            playerinfo.ID = actorID;
            if (playerinfo.HeroParams == null)
            {
                playerinfo.HeroParams = new HeroParams();
            }
        }

        public string Name
        {
            get { return playerinfo.Name; }
            set { playerinfo.Name = value; }
        }

        /// <summary>
        /// Because this uses new rather than override, only calls made through a Player reference
        /// run it. A call made through a PhotonPlayer reference runs the base version only, which
        /// leaves playerinfo.ID stale.
        /// </summary>
        protected internal new void ChangeLocalID(int newID)
        {
            base.ChangeLocalID(newID);
            playerinfo.ID = newID;
        }

        public int ID { get { return playerinfo.ID; } }

        /// <summary>
        /// Like the other setters below, this sends only if this is the local, joined player. For a
        /// remote player, or before joining, only the local copy changes.
        /// </summary>
        public bool IsReady
        {
            get { return playerinfo.IsReady; }
            set
            {
                playerinfo.IsReady = value;
                SetProperty((byte) PowerPlantProperty.IsReady, playerinfo.IsReady);
            }
        }

        public float LoadingProgress
        {
            get { return playerinfo.LoadingProgress; }
            set
            {
                playerinfo.LoadingProgress = value;
                SetProperty((byte) PowerPlantProperty.LoadingProgress, playerinfo.LoadingProgress);
            }
        }

        public string CharacterName
        {
            get { return playerinfo.CharacterName; }
            set
            {
                // The send is skipped only when the current name is non-empty and equal to the new
                // one. If both are empty, the empty value is still stored and sent again.
                if (!string.IsNullOrEmpty(playerinfo.CharacterName) && playerinfo.CharacterName.Equals(value))
                {
                    return;
                }
                playerinfo.CharacterName = value;
                SetProperty((byte) PowerPlantProperty.HeroName, playerinfo.CharacterName);
            }
        }

        public int HeroID
        {
            get { return playerinfo.HeroID; }
            set
            {
                playerinfo.HeroID = value;
                SetProperty((byte) PowerPlantProperty.HeroID, playerinfo.HeroID);
            }
        }

        public Team Team
        {
            get { return playerinfo.Team; }
            set
            {
              playerinfo.Team = value;
              SetProperty((byte) PowerPlantProperty.Team, playerinfo.Team);
            }
        }


        public string ClientVersion
        {
            get { return playerinfo.ClientVersion; }
            set
            {
                playerinfo.ClientVersion = value;
                SetProperty((byte) PowerPlantProperty.ClientVersion, playerinfo.ClientVersion);
            }
        }

        public int PingValue
        {
            get { return playerinfo.PingValue; }
            set
            {
                playerinfo.PingValue = value;
                SetProperty((byte) PowerPlantProperty.PingValue, PingValue);
            }
        }

        public int FpsValue
        {
            get { return playerinfo.FpsValue; }
            set
            {
                playerinfo.FpsValue = value;
                SetProperty((byte) PowerPlantProperty.FpsValue, playerinfo.FpsValue);
            }
        }

        public int SlotNumber
        {
            get { return playerinfo.SlotNumber; }
            set
            {
                playerinfo.SlotNumber = value;
                SetProperty((byte) PowerPlantProperty.SlotNumber, playerinfo.SlotNumber);
            }
        }


        public HeroParams HeroParams
        {
            get { return playerinfo.HeroParams; }
            set
            {
                playerinfo.HeroParams = value;
                SetProperty((byte) PowerPlantProperty.HeroParams, (playerinfo.HeroParams as object));
            }
        }

        public int UserDBID
        {
            get { return playerinfo.UserDBID; }
            set
            {
                playerinfo.UserDBID = value;
                SetProperty((byte) PowerPlantProperty.UserDBId, playerinfo.UserDBID);
            }
        }

        public float Level
        {
            get { return playerinfo.Level; }
            set
            {
                playerinfo.Level = value;
                SetProperty((byte) PowerPlantProperty.Level, playerinfo.Level);
            }
        }

        /// <summary>
        /// This type always reports a human player.
        /// </summary>
        public bool IsBot { get { return false; } }
        public bool IsSpectator
        {
            get
            {
                return playerinfo.IsSpectator;
            }
            set
            {
                // Unlike most setters, an unchanged value causes no network send.
                if (playerinfo.IsSpectator == value)
                {
                    return;
                }
                playerinfo.IsSpectator = value;
                SetProperty((byte) PowerPlantProperty.Spectator, playerinfo.IsSpectator);
            }
        }

        public string Avatar
        {
            get
            {
                return playerinfo.Avatar;
            }
            set
            {
                playerinfo.Avatar = value;
                SetProperty((byte) PowerPlantProperty.Avatar, playerinfo.Avatar);
            }
        }

        public bool IsTeam
        {
            get { return playerinfo.IsTeam; }
            set
            {
                playerinfo.IsTeam = value;
                SetProperty((byte) PowerPlantProperty.IsTeam, playerinfo.IsTeam);
            }
        }

        /// <summary>
        /// Sends the queued table with the local actor's ID, but only in multiplayer. Whether or
        /// not it sends, the queue is discarded and manualSending is cleared, so outside
        /// multiplayer any queued changes are lost.
        /// </summary>
        public void SendCachedManualyProperties()
        {
            if (propertiesToSend != null && Singleton<NetworkManager>.instance.isMultiplayer)
            {
                LoadBalancingClient.OpSetPropertiesOfActor(ID, propertiesToSend);
            }
            propertiesToSend = null;
            manualSending = false;
        }


        private void SetProperty(byte property, object value)
        {
            // All three conditions must hold before anything is queued. Remote players and clients
            // that are not in a room never queue values.
            if (IsLocal
                && LoadBalancingClient != null
                && LoadBalancingClient.State == LoadbalancingApi.ClientState.Joined)
            {
                if (propertiesToSend == null)
                {
                    propertiesToSend = new Hashtable();
                }
                // A repeated key overwrites the earlier one. For example, setting PingValue to 40
                // and then to 55 in one manual batch sends only 55.
                propertiesToSend[property] = value;

                // Without batching, every single setter call produces its own
                // OpSetPropertiesOfActor request.
                if (!manualSending)
                {
                    SendCachedManualyProperties();
                }
            }
        }

        public override Hashtable AllProperties
        {
            get
            {
                // The table starts as a copy of CustomProperties. The byte-keyed entries written
                // after it replace any same keys, so playerinfo values take precedence.
                Hashtable allProperties = new Hashtable();
                allProperties.Merge(CustomProperties);
                allProperties[(byte) PowerPlantProperty.Name] = Name;
                allProperties[(byte) PowerPlantProperty.Team] = Team; 
                allProperties[(byte) PowerPlantProperty.FpsValue] = playerinfo.FpsValue;
                allProperties[(byte) PowerPlantProperty.PingValue] = playerinfo.PingValue;
                allProperties[(byte) PowerPlantProperty.SlotNumber] = playerinfo.SlotNumber;
                allProperties[(byte) PowerPlantProperty.Level] = playerinfo.Level;
                allProperties[(byte) PowerPlantProperty.HeroName] = playerinfo.CharacterName;
                allProperties[(byte) PowerPlantProperty.HeroID] = playerinfo.HeroID;
                allProperties[(byte) PowerPlantProperty.IsReady] = IsReady;
                allProperties[(byte) PowerPlantProperty.LoadingProgress] = LoadingProgress;
                allProperties[(byte) PowerPlantProperty.HeroParams] = playerinfo.HeroParams;
                allProperties[(byte) PowerPlantProperty.UserDBId] = playerinfo.UserDBID;
                allProperties[(byte) PowerPlantProperty.ClientVersion] = playerinfo.ClientVersion;
                allProperties[(byte) PowerPlantProperty.Spectator] = IsSpectator;
                allProperties[(byte) PowerPlantProperty.Avatar] = Avatar;
                allProperties[(byte) PowerPlantProperty.IsTeam] = IsTeam;

                return allProperties;
            }
        }

        /// <summary>
        /// Applies a received property table one known key at a time. Keys that are absent leave
        /// their fields untouched.
        /// </summary>
        public override void CacheProperties(Hashtable properties)
        {
            // Nothing happens for a null or empty table, or for one that Equals the current
            // CustomProperties.
            if (properties == null || properties.Count == 0 || CustomProperties.Equals(properties))
            {
                return;
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.Name))
            {
                string newName = (string) properties[(byte) PowerPlantProperty.Name];
                // For the local player, local state is treated as authoritative. If a received
                // value differs, the local value is sent back out instead of being adopted. For
                // example, a local name of A with an incoming B sends A again, and playerinfo
                // keeps A.
                if (IsLocal)
                {
                    if (!newName.Equals(playerinfo.Name))
                    {
                        SetProperty((byte) PowerPlantProperty.Name, playerinfo.Name);
                    }
                }
                else
                {
                    playerinfo.Name = newName;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.Team))
            {
                // Team, SlotNumber, Level, HeroName and HeroID below are applied even for the
                // local player, with no echo back. Each unboxing cast needs the exact boxed type:
                // a byte for Team, an int for the slot, and a float for the level. Any other type
                // throws InvalidCastException.
                Team team = (Team) (byte) properties[(byte) PowerPlantProperty.Team];
                playerinfo.Team = team;
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.PingValue))
            {
                int ping = (int)properties[(byte)PowerPlantProperty.PingValue];
                if (IsLocal)
                {
                    if (!ping.Equals(playerinfo.PingValue))
                    {
                        // Example: with a local ping of 40 and an incoming 90, the stored value
                        // stays 40 and 40 is re-sent.
                        SetProperty((byte) PowerPlantProperty.PingValue, playerinfo.PingValue);
                    }
                }
                else
                {
                    playerinfo.PingValue = ping;
                }
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.SlotNumber))
            {
                int slotNumber = (int)properties[(byte)PowerPlantProperty.SlotNumber];
                playerinfo.SlotNumber = slotNumber;
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.Level))
            {
                float playerLevel = (float)properties[(byte)PowerPlantProperty.Level];
                playerinfo.Level = playerLevel;
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.FpsValue))
            {
                int fps = (int)properties[(byte)PowerPlantProperty.FpsValue];
                if (IsLocal)
                {
                    if (!fps.Equals(playerinfo.FpsValue))
                    {
                        SetProperty((byte) PowerPlantProperty.FpsValue, playerinfo.FpsValue);
                    }
                }
                else
                {
                    playerinfo.FpsValue = fps;
                }
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.ClientVersion))
            {
                string clientVersion = (string)properties[(byte)PowerPlantProperty.ClientVersion];
                if (IsLocal)
                {
                    if (!clientVersion.Equals(playerinfo.ClientVersion))
                    {
                        SetProperty((byte) PowerPlantProperty.ClientVersion, playerinfo.ClientVersion);
                    }
                }
                else
                {
                    playerinfo.ClientVersion = clientVersion;
                }
            }


            if (properties.ContainsKey((byte) PowerPlantProperty.HeroName))
            {
                string heroName = (string) properties[(byte) PowerPlantProperty.HeroName];
                playerinfo.CharacterName = heroName;
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.HeroID))
            {
                int heroID = (int)properties[(byte)PowerPlantProperty.HeroID];
                playerinfo.HeroID = heroID;
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.IsReady))
            {
                bool isReady = (bool) properties[(byte) PowerPlantProperty.IsReady];
                if (IsLocal)
                {
                    if (!isReady.Equals(playerinfo.IsReady))
                    {
                        SetProperty((byte) PowerPlantProperty.IsReady, playerinfo.IsReady);
                    }
                }
                else
                {
                    playerinfo.IsReady = isReady;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.LoadingProgress))
            {
                float progress = (float) properties[(byte) PowerPlantProperty.LoadingProgress];
                if (IsLocal)
                {
                    if (!progress.Equals(playerinfo.LoadingProgress))
                    {
                        SetProperty((byte) PowerPlantProperty.LoadingProgress, playerinfo.LoadingProgress);
                    }
                }
                else
                {
                    playerinfo.LoadingProgress = progress;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.HeroParams))
            {
                HeroParams newPlayerSkins = (HeroParams) properties[(byte) PowerPlantProperty.HeroParams];
                if (IsLocal)
                {
                    // This compares references, not contents. A received object with identical
                    // values is still a different instance, so the local player re-sends its
                    // HeroParams.
                    if ((object) newPlayerSkins != (object) playerinfo.HeroParams)
                    {
                        SetProperty((byte) PowerPlantProperty.HeroParams, playerinfo.HeroParams);
                    }
                }
                else
                {
                    playerinfo.HeroParams = newPlayerSkins;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.UserDBId))
            {
                int userDBId = (int) properties[(byte) PowerPlantProperty.UserDBId];
                if (IsLocal)
                {
                    if (!userDBId.Equals(playerinfo.UserDBID))
                    {
                        SetProperty((byte) PowerPlantProperty.UserDBId, playerinfo.UserDBID);
                    }
                }
                else
                {
                    playerinfo.UserDBID = userDBId;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.Spectator))
            {
                bool isSpectator = (bool) properties[(byte) PowerPlantProperty.Spectator];
                if (IsLocal)
                {
                    if (!isSpectator.Equals(playerinfo.IsSpectator))
                    {
                        SetProperty((byte) PowerPlantProperty.Spectator, playerinfo.IsSpectator);
                    }
                }
                else
                {
                    playerinfo.IsSpectator = isSpectator;
                }
            }

            if (properties.ContainsKey((byte) PowerPlantProperty.Avatar))
            {
                string avatar = (string) properties[(byte) PowerPlantProperty.Avatar];
                if (IsLocal)
                {
                    if (!avatar.Equals(playerinfo.Avatar))
                    {
                        SetProperty((byte) PowerPlantProperty.Avatar, playerinfo.Avatar);
                    }
                }
                else
                {
                    playerinfo.Avatar = avatar;
                }
            }

            if (properties.ContainsKey((byte)PowerPlantProperty.IsTeam))
            {
                bool isTeam = (bool)properties[(byte)PowerPlantProperty.IsTeam];
                if (IsLocal)
                {
                    if (!isTeam.Equals(playerinfo.IsTeam))
                    {
                        SetProperty((byte) PowerPlantProperty.IsTeam, playerinfo.IsTeam);
                    }
                }
                else
                {
                    playerinfo.IsTeam = isTeam;
                }
            }

            // Photon's MergeStringKeys copies only entries with string keys, so the byte-keyed
            // values handled above are not stored in CustomProperties.
            CustomProperties.MergeStringKeys(properties);
        }

        /// <summary>
        /// Text comes entirely from playerinfo.
        /// </summary>
        public override string ToString()
        {
            return playerinfo.ToString();
        }

    }
}
