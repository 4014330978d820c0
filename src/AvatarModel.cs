/*
 * Describes one avatar as read and written with JsonFx: its id and required rank, a texture
 * fetched lazily from TextureManager by that id, and season and hero fields kept out of JSON.
 */
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

[Serializable]
public class AvatarModel
{
    public string AvatarId;

    public int requiredRank = -1;

    [JsonIgnore]
    private Texture2D _Texture;

    public Texture2D Texture {
        get {
            // A null result from GetTexture is not cached, so every later read calls Load again.
            if (_Texture == null) {
                Load();
            }
            return _Texture;
        }
    }

    public void Load()
    {
        _Texture = Singleton<TextureManager>.instance.GetTexture(AvatarId);
    }

    public bool IsFromCurrentSeason()
    {
        // SeasonNumber is marked JsonIgnore, so it is never filled from JSON and must be set in
        // code before this comparison means anything.
        return SeasonNumber == Singleton<AvatarManager>.instance.CurrentSeason;
    }


    #region local properties setup from avatarId

    [JsonIgnore]
    internal bool IsCurrentSeason;

    [JsonIgnore]
    internal bool IsSpecial;
    
    [JsonIgnore]
    internal Int32   SeasonNumber;
    [JsonIgnore]
    internal String  HeroId;
    [JsonIgnore]
    internal HeroAvatarType  HeroAvatarRankType = HeroAvatarType.None;
    internal AvatarRank HeroAvatarRank          = AvatarRank.None;
    
    public enum HeroAvatarType {
        None,
        Wins,
        Kills        
    }  


    public enum AvatarRank {

        None        = 0,
        Top25       = 1,
        First       = 2
    }       
    
    #endregion
}
