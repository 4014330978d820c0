/*
 * String keys for room properties. Being strings, they pass through Extensions.MergeStringKeys and
 * StripToStringKeys. Each stored key is the constant's value, not its name.
 */
namespace Assets._Network.Photon.LoadbalancingApi
{

    /// <summary>
    /// Class defines common Room properties (used in matchmaking).
    /// </summary>
    public class RoomProperties
    {
        public const string MatchID = "MatchID";
        public const string Map = "Map";
        public const string MapType = "MapType";
        public const string GameMode = "GameMode";
        public const string Tag = "Tag";
        public const string Draft = "Draft";
        public const string RoomState = "RoomState";
        public const string DisplayName = "DisplayName";
        public const string AddBots = "AddBots";
        public const string Branch = "Branch";
        /// <summary>
        /// From here on, the stored strings differ from the constant names ("GUID", "SpecCount",
        /// "Server").
        /// </summary>
        public const string GameServerGUID = "GUID";
        public const string SpectatorsCount = "SpecCount";
        public const string GameServer = "Server";
    }
}
