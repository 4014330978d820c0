/*
 * Keeps the list of avatars a user can pick and tracks the current one. Initialize waits frame by
 * frame for init data, then builds the list from the default avatar, per-season copies of the base
 * avatars, special avatars, and hero kill and win avatars. The current avatar comes from the user
 * profile and is reset when a new profile arrives. Each change raises onAvatarChange and schedules
 * a delayed server sync. If the sync fails, the avatar reverts to the profile's avatar.
 */
using System.Linq;
using Assets._Manager;
using Galmetec.ServerEngine.Client.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarManager : Singleton<AvatarManager>
{
    public static Action onAvatarChange;
    public List<AvatarModel> AllAvailableAvatars;
    internal int CurrentSeason;
    public string DefaultAvatarId;

    private AvatarModel _current;
    public AvatarModel CurrentAvatar
    {
        get
        {
            // If the profile names an id that is not in the list, Find returns null; the getter
            // then returns null and retries on the next read.
            if(_current == null)
                _current = GetProfileAvatar();
            return _current;
        }
        set
        {
            // Setting null selects the default: the list entry with DefaultAvatarId, unless the
            // current avatar is already the default, in which case it is kept and nothing fires.
            if (value == null)
            {
                if (_current == null || _current.AvatarId != DefaultAvatarId)
                {
                    value = AllAvailableAvatars.Find(obj => obj.AvatarId == DefaultAvatarId);
                }
                else
                {
                    value = _current;
                }
            }
            // Only a different reference fires the event and restarts the sync timer; assigning
            // the same object does nothing.
            if (_current != value)
            {
                _current = value;
                if (onAvatarChange != null)
                {
                    onAvatarChange();
                }

                this.ScheduleSyncAvatarChange();
            }
        }
    }

    public bool IsCurrentDefault()
    {
        return this.CurrentAvatar.AvatarId == this.DefaultAvatarId;
    }

    public bool IsDefault(string avatarId)
    {
        return avatarId == this.DefaultAvatarId;
    }

    private AvatarModel _defaultAvatar;

    public AvatarModel DefaultAvatar
    {
        get
        {
            return _defaultAvatar;
        }

        private set
        {
            _defaultAvatar = value;
        }
    }

    public AvatarModel GetAvatarByRank(int rank)
    {
        AvatarModel model = null;
        // Ranks outside the MaxRank..MinRank range fall back to the default. Inside the range,
        // only a current-season avatar with exactly that required rank matches; otherwise the
        // default is returned.
        if (rank > UserProfile.MinRank || rank < UserProfile.MaxRank)
            return DefaultAvatar;

        model = AllAvailableAvatars.FirstOrDefault(avatar => avatar.IsCurrentSeason && avatar.requiredRank == rank);

        if (model == null)
            return DefaultAvatar;

        return model;
    }

    public AvatarModel GetAvatarByName(string avatarId)
    {
        AvatarModel model = null;
        // An unknown id maps to the default avatar instead of null.
        model = AllAvailableAvatars.FirstOrDefault(avatar => avatar.AvatarId == avatarId);

        if (model == null)
            return DefaultAvatar;

        return model;
    }

    void Start()
    {
        PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve += this.UserProfileReceived;
        StartCoroutine(this.Initialize());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(PersistentSingleton<ServiceManager>.instance != null)
        {
            PersistentSingleton<ServiceManager>.instance.onUserProfileRecieve -= this.UserProfileReceived;
        }
    }

    void UserProfileReceived(UserProfile obj)
    {
        this.CurrentAvatar = this.GetProfileAvatar();
    }

    IEnumerator Initialize()
    {
        while (PersistentSingleton<InitDataManager>.instance == null || !PersistentSingleton<InitDataManager>.instance.DataLoaded)
        {
            yield return new WaitForEndOfFrame();
        }
        var avatarData = PersistentSingleton<InitDataManager>.instance.AvatarData;
        if (avatarData != null)
        {
            // Base avatars are sorted with the highest required rank first, so each season block
            // lists them in that order.
            var availableAvatars = avatarData.AvaiableAvatars.OrderByDescending(a => a.requiredRank).ToList();
            this.DefaultAvatarId = avatarData.DefaultAvatarId;
            this.CurrentSeason = avatarData.CurrentSeason;
            this._current = GetProfileAvatar();
            // The default avatar is a new model with required rank -1 and is the first list entry.
            // Its IsCurrentSeason stays false, so a rank lookup never matches it directly.
            this.DefaultAvatar = new AvatarModel { AvatarId = this.DefaultAvatarId, requiredRank = -1 };
            this.AllAvailableAvatars = new List<AvatarModel> {this.DefaultAvatar};
            
            foreach(var seasonAvatar in avatarData.AvatarSesons)
            {
                foreach(var specialAvatar in seasonAvatar.SpecialAvatars)
                {
                    specialAvatar.IsSpecial = true;
                    specialAvatar.SeasonNumber = seasonAvatar.SeasonNumber;
                }
                var isCurrentSeason = seasonAvatar.SeasonNumber == avatarData.CurrentSeason;
                // A season avatar's id joins the season name and the base id; for example, season
                // "S1" with base "Wolf" gives "S1Wolf". Only the season equal to CurrentSeason is
                // flagged as current.
                this.AllAvailableAvatars.AddRange(availableAvatars.Select(
                    s => new AvatarModel
                    {
                        AvatarId = seasonAvatar.SeasonName + s.AvatarId,
                        requiredRank = s.requiredRank,
                        IsCurrentSeason = isCurrentSeason,
                        SeasonNumber = seasonAvatar.SeasonNumber
                    }));
                this.AllAvailableAvatars.AddRange(seasonAvatar.SpecialAvatars);
            }

            // Pass 1 adds First hero avatars and pass 2 adds Top25, each for both kills and wins,
            // all at required rank 16.
            for(int i = 1 ; i <= 2 ; i++)
            {
                foreach(var avatarRank in PersistentSingleton<InitDataManager>.instance.AvatarData.AvatarRanks)
                {
                    this.AllAvailableAvatars.Add(new AvatarModel
                    {
                        AvatarId = avatarRank.GetAvatarHeroKillRankId(i),
                        HeroAvatarRankType = AvatarModel.HeroAvatarType.Kills,
                        HeroAvatarRank = (AvatarModel.AvatarRank)(i == 1 ? AvatarModel.AvatarRank.First : AvatarModel.AvatarRank.Top25),
                        HeroId = avatarRank.HeroId,
                        requiredRank = 16,
                        IsCurrentSeason = avatarRank.SeasonNumber == avatarData.CurrentSeason,
                        SeasonNumber = avatarRank.SeasonNumber
                    });
                }
                foreach(var avatarRank in PersistentSingleton<InitDataManager>.instance.AvatarData.AvatarRanks)
                {
                    this.AllAvailableAvatars.Add(new AvatarModel
                    {
                        AvatarId = avatarRank.GetAvatarHeroWinRankId(i),
                        HeroAvatarRankType = AvatarModel.HeroAvatarType.Wins,
                        HeroAvatarRank = (AvatarModel.AvatarRank)(i == 1 ? AvatarModel.AvatarRank.First : AvatarModel.AvatarRank.Top25),
                        HeroId = avatarRank.HeroId,
                        requiredRank = 16,
                        IsCurrentSeason = avatarRank.SeasonNumber == avatarData.CurrentSeason,
                        SeasonNumber = avatarRank.SeasonNumber
                    });
                }
            }
        }
    }

    AvatarModel GetProfileAvatar()
    {
        // No profile or an empty avatar gives the default; an id missing from the list gives null.
        var profile = ServiceManager.OutGameUserProfile;
        if(profile != null && !String.IsNullOrEmpty(profile.Avatar))
        {
            return this.AllAvailableAvatars.Find(obj => obj.AvatarId == profile.Avatar);
        }
        return this.DefaultAvatar;
    }

    public float syncAvatarChangeDelay = 5f;
    /// <summary>
    /// Each change restarts the timer, so several changes within syncAvatarChangeDelay seconds send
    /// a single sync carrying the last choice.
    /// </summary>
    private void ScheduleSyncAvatarChange()
    {
        this.CancelInvoke("SyncAvatarChange");
        this.Invoke("SyncAvatarChange", this.syncAvatarChangeDelay);
    }

    void SyncAvatarChange()
    {
        // A failed sync resets the avatar from the profile. That change schedules another sync,
        // which then finds equal ids and sends nothing.
        if(this.CurrentAvatar.AvatarId != ServiceManager.OutGameUserProfile.Avatar)
        {
            ServiceManager.OutGameUserProfile.SyncAvatarChange(this.CurrentAvatar.AvatarId, success =>
            {
                if(!success)
                {
                    this.CurrentAvatar = GetProfileAvatar();
                }
            });
        }
    }
}
