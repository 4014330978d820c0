/*
 * Holds one player's match entry: identity, team, slot, hero choice, readiness and live stats such
 * as ping, FPS and loading progress. The constructors fill every identifier with -1 and every
 * string with empty text, and read the account ID from ServiceManager.User when one exists. Loaded
 * is computed on each read by searching NetworkManager's room players for an entry with the same
 * ID.
 */
using System;
using System.Linq;
using Assets._Skins;

namespace Assets._Client
{
    [Serializable]
    public class PlayerInfo : IPlayer
    {
        public int ID
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public bool IsReady
        {
            get;
            set;
        }
        public Team Team
        {
            get;
            set;
        }
        public string CharacterName
        {
            get;
            set;
        }
        public int UserDBID
        {
            get;
            set;
        }
        public int SlotNumber
        {
            get;
            set;
        }
        public HeroParams HeroParams
        {
            get;
            set;
        }
        public string Mutagens
        {
            get;
            set;
        }
        public bool IsBot {
            get;
            set;
        }
        public float Level
        {
            get;
            set;
        }
        public string ClientVersion
        {
            get;
            set;
        }

        public int HeroID
        {
            get;
            set;
        }

        public int PingValue { get; set; }
        public float LoadingProgress { get; set; }
        public bool IsSpectator { get; set; }
        public int FpsValue { get; set; }
        public string Avatar { get; set; }
        public bool IsTeam { get; set; }

        /// <summary>
        /// Whether this player has finished loading the match. A bot has nothing to load; a player is
        /// looked up by ID among the room's players, since the roster the master sends holds copies.
        /// </summary>
        public bool Loaded
        {
            // Needs a room player with this ID whose LoadingProgress is at least 1. A progress of
            // 0.99 still counts as not loaded, and an ID missing from the room gives false.
            get { return IsBot || NetworkManager.instance.GetPlayersInRoom(true).Any(p => p.ID == ID && p.LoadingProgress >= 1); }
        }

        public PlayerInfo()
        {
            // ID, HeroID and SlotNumber start at -1 rather than 0, and Team starts as West.
            ID = -1;
            IsReady = false;
            Team = Team.West;
            CharacterName = string.Empty;
            HeroID = -1;
            // Falls back to -1 when ServiceManager.User is null.
            UserDBID = ServiceManager.User != null ?
                       ServiceManager.User.UserId : -1;
            SlotNumber = -1;
            LoadingProgress = 0;
            ClientVersion = string.Empty;
            IsBot = false;
            Avatar = string.Empty;  
        }

        /// <summary>
        /// Runs the parameterless constructor first, so all of its defaults hold before the name
        /// and version are applied.
        /// </summary>
        public PlayerInfo(string playerName, string clientVersion)
            : this()
        {
            Name = playerName;
            ClientVersion = clientVersion;
            if (ServiceManager.User != null)
            {
                UserDBID = ServiceManager.User.UserId;
            }
            // Only this constructor creates HeroParams; the parameterless one leaves it null.
            HeroParams = new HeroParams();
        }

        /// <summary>
        /// Builds a space-separated debug line such as "p1  3   Mage   False   True   West   7
        /// 0UserDBID: 12". SlotNumber is followed directly by "UserDBID:" with no gap.
        /// </summary>
        public override string ToString()
        {
            return Name + "  " + ID + "   " + CharacterName +
                   "   " + IsBot + "   " + IsReady + "   " + Team +
                   "   " + HeroID + "   " + SlotNumber + "UserDBID: " + UserDBID ;
        }
    }
}
