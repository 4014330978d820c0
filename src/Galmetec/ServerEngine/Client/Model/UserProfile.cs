using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Galmetec.ServerEngine.Client.JsonFx;
using UnityEngine;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The logged-in user's out-of-match data: account level and experience, ranks, avatar,
    /// reagents, owned characters, match totals and the inventory. Rank 1 (MaxRank) is the best;
    /// -1 means not ranked yet.
    /// </summary>
    public class UserProfile
    {
        public const int MaxRank = 1;
        public const int MinRank = 25;

        /// <summary>
        /// Experience from one account level to the next grows by this much a level.
        /// </summary>
        private const int AccountLevelExpStep = 500;
        private const int CharacterLevelExpStep = 300;

        /// <summary>
        /// Raised after RefreshHeroes with the new characters, or null when the download failed.
        /// </summary>
        public static Action<List<HeroUserData>> OnHeroesRecieve = delegate { };

        /// <summary>
        /// Raised with the new total of all reagents whenever they change.
        /// </summary>
        public static Action<int> OnReagentsChange = delegate { };

        public UserProfile()
        {
            Rank = -1;
            TeamRank = -1;
            AvatarList = new List<string>();
            Characters = new List<HeroUserData>();
            Reagents = new List<Reagent>();
            OverallMatchStatistics = new MatchStatistics();
            Inventory = new Inventory();
        }

        public int UserId { get; set; }

        public string Username { get; set; }

        public int AccountLevel { get; set; }

        public int AccountExperience { get; set; }

        public string Avatar { get; set; }

        public List<string> AvatarList { get; set; }

        public int Rank { get; set; }

        public int TeamRank { get; set; }

        public int WinInRow { get; set; }

        public int TeamWinInRow { get; set; }

        public int MatchCount { get; set; }

        public int TimePlayedInMinutes { get; set; }

        public int TotalCrownsEarned { get; set; }

        public int TotalCrownsSpent { get; set; }

        public int ConsecutiveLogins { get; set; }

        public bool NewRewardGranted { get; set; }

        public int SkillRating_NonRankedSolo { get; set; }

        public int SkillRating_NonRankedTeam { get; set; }

        public int SkillRating_RankedSolo { get; set; }

        public int SkillRating_RankedTeam { get; set; }

        public MatchStatistics OverallMatchStatistics { get; set; }

        public List<HeroUserData> Characters { get; set; }

        public List<Reagent> Reagents { get; set; }

        public Inventory Inventory { get; set; }

        /// <summary>
        /// Whether the next profile download replaces the inventory too; set by RefreshProfile.
        /// </summary>
        [JsonIgnore]
        public bool InventoryApplyChangesOnUserProfileRecieve { get; set; }

        /// <summary>
        /// Experience an account needs in all to reach the level; 0 for level 1.
        /// </summary>
        public static int GetAccountLevelExpRequired(int level)
        {
            return level <= 1 ? 0 : AccountLevelExpStep * (level - 1) * level / 2;
        }

        public static int GetCharacterLevelExpRequired(int level)
        {
            return level <= 1 ? 0 : CharacterLevelExpStep * (level - 1) * level / 2;
        }

        public int GetCurrentAccountExperience()
        {
            return AccountExperience;
        }

        /// <summary>
        /// Wins in a row that the current solo or team rank asks for; 0 when the rank has no entry.
        /// </summary>
        public int GetCurrentRankRequiredGameWins(bool isTeam)
        {
            int rank = isTeam ? TeamRank : Rank;
            var rankData = PersistentSingleton<InitDataManager>.instance.RankData.FirstOrDefault(data => data.Rank == rank);
            return rankData == null ? 0 : rankData.Requirement;
        }

        public bool OwnsHero(string heroDefId)
        {
            return Characters != null && Characters.Any(character => character.DefId == heroDefId);
        }

        /// <summary>
        /// True when an item of this definition is in the inventory, the overflow or bound to a
        /// character.
        /// </summary>
        public bool IsItemInUserProfile(string itemDefId)
        {
            if (Inventory != null && (Inventory.Items.Any(item => item.DefId == itemDefId) || Inventory.OverflowItems.Any(item => item.DefId == itemDefId)))
            {
                return true;
            }
            return Characters != null && Characters.Any(character => character.ItemSlots.Any(slot => slot.BindedItem != null && slot.BindedItem.DefId == itemDefId));
        }

        /// <summary>
        /// Adds each reagent's quantity to the one of the same type.
        /// </summary>
        public void SumReagents(List<Reagent> reagents)
        {
            if (reagents == null)
            {
                return;
            }

            foreach (Reagent reagent in reagents)
            {
                Reagent own = Reagents.FirstOrDefault(r => r.Type == reagent.Type);
                if (own == null)
                {
                    Reagents.Add(new Reagent { Type = reagent.Type, Quantity = reagent.Quantity });
                }
                else
                {
                    own.Quantity += reagent.Quantity;
                }
            }
            OnReagentsChange(Reagents.Sum(r => r.Quantity));
        }

        /// <summary>
        /// Downloads the profile again; the inventory is replaced too only when asked.
        /// </summary>
        public void RefreshProfile(bool inventoryApplyChanges)
        {
            InventoryApplyChangesOnUserProfileRecieve = inventoryApplyChanges;
            PersistentSingleton<ServiceManager>.instance.GetUserProfile(UserId);
        }

        public void RefreshHeroes()
        {
            PersistentSingleton<ServiceManager>.instance.GetCurrentUserCharacters((obj, task) =>
            {
                List<HeroUserData> characters = obj as List<HeroUserData>;
                if (characters != null)
                {
                    Characters = characters;
                    // The out-of-game heroes cache their database values; they are read again
                    // from the new characters.
                    foreach (var hero in PersistentSingleton<InitDataManager>.instance.OutGameHeroes)
                    {
                        hero.HeroDataBaseValues = null;
                    }
                }
                OnHeroesRecieve(characters);
            });
        }

        public void RefreshReagents()
        {
            PersistentSingleton<ServiceManager>.instance.GetUserReagents((obj, task) =>
            {
                List<Reagent> reagents = obj as List<Reagent>;
                if (reagents == null)
                {
                    Debug.LogError("Couldn't download reagents!");
                    return;
                }
                Reagents = reagents;
                OnReagentsChange(Reagents.Sum(r => r.Quantity));
            });
        }

        /// <summary>
        /// Stores the chosen avatar on the backend; done gets whether it was taken.
        /// </summary>
        public void SyncAvatarChange(string avatarId, Action<bool> done)
        {
            int userId = UserId;
            PersistentSingleton<ServiceManager>.instance.Optimal(
                () => PersistentSingleton<ServiceManager>.instance.UserProfileService.SetAvatar(userId, avatarId),
                (obj, task) =>
                {
                    bool success = obj != null && (bool)obj;
                    if (success)
                    {
                        Avatar = avatarId;
                    }
                    if (done != null)
                    {
                        done(success);
                    }
                });
        }

        /// <summary>
        /// Takes every stored value of the other profile but its inventory.
        /// </summary>
        public void CopyDataExcludeInventory(UserProfile other)
        {
            foreach (PropertyInfo property in typeof(UserProfile).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.Name != "Inventory" && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    property.SetValue(this, property.GetValue(other, null), null);
                }
            }
        }
    }
}
