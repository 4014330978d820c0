/*
 * Wraps each profile action of the backend in one method. Each method passes a path made of
 * userProfile/UserProfile/ and its own name, with an anonymous object built from its parameters,
 * to the Receive, ReceiveList or ReceiveBool helper inherited from BaseService, and returns what
 * that helper gives back. The methods share no state and need no order of calls. The anonymous
 * objects take their property names from the parameters, so renaming a parameter also renames the
 * field handed on.
 */
using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// Profiles, characters and what is bound to them, proficiencies, skill upgrades and
    /// reagents.
    /// </summary>
    public class UserProfileService : BaseService
    {
        public UserProfile AddUserProfile(int userId)
        {
            return Receive<UserProfile>("userProfile/UserProfile/AddUserProfile", new { userId });
        }

        public UserProfile GetUserProfileByUserId(int userId)
        {
            // Takes the same user id argument as the initial and friend variants; only the path
            // differs.
            return Receive<UserProfile>("userProfile/UserProfile/GetUserProfileByUserId", new { userId });
        }

        /// <summary>
        /// The first download after logging in, which also counts the day's login.
        /// </summary>
        public UserProfile InitialGetUserProfileByUserId(int userId)
        {
            return Receive<UserProfile>("userProfile/UserProfile/InitialGetUserProfileByUserId", new { userId });
        }

        public UserProfile GetFriendUserProfileByUserId(int userId)
        {
            return Receive<UserProfile>("userProfile/UserProfile/GetFriendUserProfileByUserId", new { userId });
        }

        public List<UserProfileDTO> GetUserProfilesByUserIds(List<int> userIds)
        {
            // All ids go in one call, as a single userIds field.
            return ReceiveList<UserProfileDTO>("userProfile/UserProfile/GetUserProfilesByUserIds", new { userIds });
        }

        public PagginatedUserProfilesDTO FindUserProfilesByUsernamePrefix(string prefix, int itemsOnPage, int page)
        {
            // No range check happens here, so zero or negative itemsOnPage and page reach the
            // backend unchanged.
            return Receive<PagginatedUserProfilesDTO>("userProfile/UserProfile/FindUserProfilesByUsernamePrefix", new { prefix, itemsOnPage, page });
        }

        public List<HeroUserData> GetAllUserCharacters(int userId)
        {
            return ReceiveList<HeroUserData>("userProfile/UserProfile/GetAllUserCharacters", new { userId });
        }

        /// <summary>
        /// The id of the item now bound to the character's slot of that type.
        /// </summary>
        public string BindItem(int userId, string characterDefId, string itemType, string itemId)
        {
            // characterDefId and itemType together choose the slot, and itemId is the item placed
            // in it.
            return Receive<string>("userProfile/UserProfile/BindItem", new { userId, characterDefId, itemType, itemId });
        }

        /// <summary>
        /// The id of the item taken off the slot and put back in the inventory.
        /// </summary>
        public string UnbindItem(int userId, string characterDefId, string itemType)
        {
            // Takes no itemId: the slot alone, given by characterDefId and itemType, decides what
            // comes off.
            return Receive<string>("userProfile/UserProfile/UnbindItem", new { userId, characterDefId, itemType });
        }

        public List<Proficiency> GetAllCharacterProficiencies(int userId, string characterDefId)
        {
            return ReceiveList<Proficiency>("userProfile/UserProfile/GetAllCharacterProficiencies", new { userId, characterDefId });
        }

        public bool ReturnUsedProficiencyPoints(int userId, string characterDefId)
        {
            // Only the user and the character go with this call; no proficiency type is named.
            return ReceiveBool("userProfile/UserProfile/ReturnUsedProficiencyPoints", new { userId, characterDefId });
        }

        public bool InsertProficiencyPoint(int userId, string characterDefId, string proficiencyType)
        {
            return ReceiveBool("userProfile/UserProfile/InsertProficiencyPoint", new { userId, characterDefId, proficiencyType });
        }

        public List<SkillUpgrade> GetAllSkillUpgrades(int userId, string characterDefId)
        {
            return ReceiveList<SkillUpgrade>("userProfile/UserProfile/GetAllSkillUpgrades", new { userId, characterDefId });
        }

        public bool UpdateAllSkillUpgrades(int userId, string characterDefId, List<SkillUpgrade> skillUpgrades)
        {
            // The full list goes in one call, so every upgrade of the character is sent together.
            return ReceiveBool("userProfile/UserProfile/UpdateAllSkillUpgrades", new { userId, characterDefId, skillUpgrades });
        }

        public List<Reagent> GetUserReagents(int userId)
        {
            return ReceiveList<Reagent>("userProfile/UserProfile/GetUserReagents", new { userId });
        }

        public bool SetAvatar(int userId, string avatar)
        {
            return ReceiveBool("userProfile/UserProfile/SetAvatar", new { userId, avatar });
        }

        public bool Test_SetHeroesLevel(int userId, int level)
        {
            // The path keeps the Test_ prefix, so it must match the backend action name as
            // written.
            return ReceiveBool("userProfile/UserProfile/Test_SetHeroesLevel", new { userId, level });
        }

        public bool Test_AddReagents(int userId, List<Reagent> reagents)
        {
            // The reagent list is handed on whole, as one reagents field.
            return ReceiveBool("userProfile/UserProfile/Test_AddReagents", new { userId, reagents });
        }
    }
}
