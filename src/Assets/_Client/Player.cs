/*
 * Defines the team a player or unit belongs to, and the IPlayer contract for per-player match
 * data: identity, team, slot, chosen hero, level, bot flag, loading progress, ping and frame rate.
 */
using Assets._Skins;

namespace Assets._Client
{
    /// <summary>
    /// Stored as a byte; values follow declaration order, so None is 0 and Any is 13.
    /// </summary>
    public enum Team : byte
    {
        None,
        East,
        West,
        Spectator,
        Jungle,
        DM1,
        DM2,
        DM3,
        DM4,
        DM5,
        DM6,
        DM7,
        DM8,
        Any
    }

    public interface IPlayer
    {
        int ID { get; }
        string Name { get; set; }
        Team Team { get; set; }
        
        int SlotNumber { get; set; }
        
        string CharacterName { get; set; }
        int HeroID { get; set; }
        int UserDBID { get; set; }

        HeroParams HeroParams { get; set; }

        float Level { get; set; }

        bool IsBot { get; }
        float LoadingProgress { get; }
        int PingValue { get; }

        bool IsSpectator { get; }

        int FpsValue { get; }

        string Avatar { get; set; }
        bool IsTeam { get; set; }
    }
}
