// Stand-in for the game's backend server (not the real one): userProfile/UserProfile/* (profiles,
// characters, bound items, proficiencies, skill upgrades, reagents).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class ProfileEndpoints
    {
        public static void Register(BackendServer server)
        {
            const string P = "userProfile/UserProfile/";
            server.Register(P + "AddUserProfile", AddUserProfile);
            server.Register(P + "GetUserProfileByUserId", c => c.Store.FullProfile(c.Int("userId")));
            server.Register(P + "InitialGetUserProfileByUserId", InitialGetUserProfile);
            server.Register(P + "GetFriendUserProfileByUserId", c => c.Store.FullProfile(c.Int("userId")));
            server.Register(P + "GetUserProfilesByUserIds", c => new JsonArray(c.Array("userIds").Select(id => c.Store.Profile(id.GetValue<int>())).Where(p => p != null).Select(p => (JsonNode)Dto(p, 0)).ToArray()));
            server.Register(P + "FindUserProfilesByUsernamePrefix", FindByPrefix);
            server.Register(P + "GetAllUserCharacters", c => Characters(c).DeepClone());
            server.Register(P + "BindItem", BindItem);
            server.Register(P + "UnbindItem", UnbindItem);
            server.Register(P + "GetAllCharacterProficiencies", c => CharacterList(c, "Proficiencies"));
            server.Register(P + "ReturnUsedProficiencyPoints", ReturnUsedProficiencyPoints);
            server.Register(P + "InsertProficiencyPoint", InsertProficiencyPoint);
            server.Register(P + "GetAllSkillUpgrades", c => CharacterList(c, "SkillUpgrades"));
            server.Register(P + "UpdateAllSkillUpgrades", c =>
            {
                JsonObject character = c.Store.Character(c.Int("userId"), c.Str("characterDefId"));
                if (character == null) return false;
                character["SkillUpgrades"] = c.Array("skillUpgrades").DeepClone();
                return true;
            });
            server.Register(P + "GetUserReagents", c => c.Store.Profile(c.Int("userId")) == null ? null : c.Store.Reagents(c.Int("userId")).DeepClone());
            server.Register(P + "SetAvatar", SetAvatar);
            server.Register(P + "Test_SetHeroesLevel", c =>
            {
                JsonObject profile = c.Store.Profile(c.Int("userId"));
                if (profile == null) return false;
                foreach (JsonObject character in BackendStore.Items(profile, "Characters").OfType<JsonObject>()) character["Level"] = c.Int("level");
                return true;
            });
            server.Register(P + "Test_AddReagents", c =>
            {
                int userId = c.Int("userId");
                if (c.Store.Profile(userId) == null) return false;
                foreach (JsonObject reagent in c.Array("reagents").OfType<JsonObject>()) c.Store.AddReagent(userId, BackendStore.Text(reagent, "Type"), BackendStore.Number(reagent, "Quantity"));
                return true;
            });
        }

        public static JsonObject Dto(JsonObject profile, int score)
        {
            return new JsonObject
            {
                ["UserId"] = BackendStore.Number(profile, "UserId"),
                ["Username"] = BackendStore.Text(profile, "Username"),
                ["Avatar"] = BackendStore.Text(profile, "Avatar"),
                ["AccountLevel"] = BackendStore.Number(profile, "AccountLevel"),
                ["Rank"] = BackendStore.Number(profile, "Rank"),
                ["MatchCount"] = BackendStore.Number(profile, "MatchCount"),
                ["TotalWins"] = BackendStore.Number(profile["OverallMatchStatistics"], "TotalWins"),
                ["Score"] = score
            };
        }

        /// <summary>
        /// A new profile from the data file's NewProfile, with its starting inventory.
        /// </summary>
        private static object AddUserProfile(Call call)
        {
            int userId = call.Int("userId");
            JsonObject user = call.Store.User(userId);
            if (user == null)
            {
                return null;
            }
            if (call.Store.Profile(userId) == null)
            {
                JsonObject template = call.Store.Data["NewProfile"] as JsonObject ?? new JsonObject();
                JsonObject profile = (JsonObject)template.DeepClone();
                profile.Remove("StartingItems");
                profile.Remove("StartingCharacters");
                profile.Remove("PagesCount");
                profile["UserId"] = userId;
                profile["Username"] = BackendStore.Text(user, "Username");
                profile["Characters"] = new JsonArray(BackendStore.Items(template, "StartingCharacters").Select(d => (JsonNode)call.Store.NewCharacter(d.ToString())).ToArray());
                call.Store.List("Profiles").Add(profile);
                call.Store.Reagents(userId);

                JsonObject inventory = call.Store.Inventory(userId);
                inventory["PagesCount"] = Math.Max(1, BackendStore.Number(template, "PagesCount"));
                foreach (JsonNode defId in BackendStore.Items(template, "StartingItems"))
                {
                    call.Store.PlaceItem(userId, call.Store.NewItem(defId.ToString()), true);
                }
            }
            return call.Store.FullProfile(userId);
        }

        /// <summary>
        /// Counts the day's login: the day after the last one continues the run of consecutive
        /// logins, a later day starts it again, and each new day grants the daily reward of that
        /// day of the run (the last one from then on), in each reagent kind. Only the answer of the
        /// login that granted it says so (NewRewardGranted).
        /// </summary>
        private static object InitialGetUserProfile(Call call)
        {
            int userId = call.Int("userId");
            JsonObject profile = call.Store.Profile(userId);
            if (profile == null)
            {
                return null;
            }
            DateTime today = DateTime.UtcNow.Date;
            DateTime last = BackendStore.ParseDate(profile["LastLoginDay"]).Date;
            if (last != today)
            {
                profile["ConsecutiveLogins"] = last == today.AddDays(-1) ? BackendStore.Number(profile, "ConsecutiveLogins") + 1 : 1;
                profile["LastLoginDay"] = BackendStore.Date(today);
                JsonArray rewards = (JsonArray)call.Store.Data["Settings"]["DailyRewardReagents"];
                call.Store.AddEachReagent(userId, rewards[Math.Min(rewards.Count, BackendStore.Number(profile, "ConsecutiveLogins")) - 1].GetValue<int>());
            }
            JsonObject answer = call.Store.FullProfile(userId);
            answer["NewRewardGranted"] = last != today;
            return answer;
        }

        private static object FindByPrefix(Call call)
        {
            string prefix = call.Str("prefix") ?? string.Empty;
            int perPage = Math.Max(1, call.Int("itemsOnPage"));
            int page = Math.Max(0, call.Int("page"));
            var found = call.Store.Objects("Profiles").Where(p => (BackendStore.Text(p, "Username") ?? string.Empty).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => BackendStore.Text(p, "Username")).ToList();
            return new JsonObject
            {
                ["UserProfileDtos"] = new JsonArray(found.Skip(page * perPage).Take(perPage).Select(p => (JsonNode)Dto(p, 0)).ToArray()),
                ["Page"] = page,
                ["PagesCount"] = (found.Count + perPage - 1) / perPage
            };
        }

        private static JsonArray Characters(Call call)
        {
            JsonObject profile = call.Store.Profile(call.Int("userId"));
            if (profile == null)
            {
                throw new BadRequest("No profile for user " + call.Int("userId"));
            }
            return BackendStore.Items(profile, "Characters");
        }

        private static object CharacterList(Call call, string list)
        {
            JsonObject character = call.Store.Character(call.Int("userId"), call.Str("characterDefId"));
            return character == null ? null : BackendStore.Items(character, list).DeepClone();
        }

        private static bool EachProficiency(Call call, Action<JsonObject> change)
        {
            JsonObject character = call.Store.Character(call.Int("userId"), call.Str("characterDefId"));
            if (character == null)
            {
                return false;
            }
            foreach (JsonObject proficiency in BackendStore.Items(character, "Proficiencies").OfType<JsonObject>())
            {
                change(proficiency);
            }
            return true;
        }

        /// <summary>
        /// The points go back, and the skill upgrades bought with them go back to their start.
        /// </summary>
        private static object ReturnUsedProficiencyPoints(Call call)
        {
            JsonObject character = call.Store.Character(call.Int("userId"), call.Str("characterDefId"));
            if (!EachProficiency(call, p => p["Points"] = 0))
            {
                return false;
            }
            foreach (JsonObject upgrade in BackendStore.Items(character, "SkillUpgrades").OfType<JsonObject>())
            {
                upgrade["Values"] = new JsonArray(2, 2, 2);
            }
            return true;
        }

        /// <summary>
        /// A proficiency takes at most 10 points.
        /// </summary>
        private static object InsertProficiencyPoint(Call call)
        {
            JsonObject character = call.Store.Character(call.Int("userId"), call.Str("characterDefId"));
            JsonObject proficiency = character == null ? null : BackendStore.Items(character, "Proficiencies").OfType<JsonObject>().FirstOrDefault(p => BackendStore.Text(p, "Type") == call.Str("proficiencyType"));
            if (proficiency == null || BackendStore.Number(proficiency, "Points") >= 10)
            {
                return false;
            }
            BackendStore.Add(proficiency, "Points", 1);
            return true;
        }

        /// <summary>
        /// Moves the item from the inventory into the character's slot of that type; an item the
        /// slot held goes back to the inventory where the new one was.
        /// </summary>
        private static object BindItem(Call call)
        {
            int userId = call.Int("userId");
            JsonObject character = call.Store.Character(userId, call.Str("characterDefId"));
            string itemType = call.Str("itemType");
            if (character == null)
            {
                return string.Empty;
            }
            JsonObject item = call.Store.TakeItem(userId, call.Str("itemId"));
            if (item == null)
            {
                return string.Empty;
            }

            JsonArray slots = BackendStore.Items(character, "ItemSlots");
            JsonObject slot = slots.OfType<JsonObject>().FirstOrDefault(s => BackendStore.Text(s, "Type") == itemType);
            if (slot == null)
            {
                slot = new JsonObject { ["Type"] = itemType };
                slots.Add(slot);
            }
            JsonObject previous = slot["BindedItem"] as JsonObject;
            if (previous != null)
            {
                previous = (JsonObject)previous.DeepClone();
                previous["PageNo"] = BackendStore.Number(item, "PageNo");
                previous["PosX"] = BackendStore.Number(item, "PosX");
                previous["PosY"] = BackendStore.Number(item, "PosY");
                JsonObject inventory = call.Store.Inventory(userId);
                BackendStore.Items(inventory, BackendStore.Number(previous, "PageNo") < 0 ? "OverflowItems" : "Items").Add(previous);
            }
            slot["BindedItem"] = item;
            return BackendStore.Text(item, "Id");
        }

        /// <summary>
        /// Puts the slot's item back on its old page spot (or the first free one).
        /// </summary>
        private static object UnbindItem(Call call)
        {
            int userId = call.Int("userId");
            JsonObject character = call.Store.Character(userId, call.Str("characterDefId"));
            JsonObject slot = character == null ? null : BackendStore.Items(character, "ItemSlots").OfType<JsonObject>().FirstOrDefault(s => BackendStore.Text(s, "Type") == call.Str("itemType"));
            JsonObject item = slot == null ? null : slot["BindedItem"] as JsonObject;
            if (item == null)
            {
                return string.Empty;
            }
            item = (JsonObject)item.DeepClone();
            slot["BindedItem"] = null;
            JsonObject inventory = call.Store.Inventory(userId);
            if (BackendStore.Number(item, "PageNo") >= 0 && BackendStore.Number(item, "PageNo") < BackendStore.Number(inventory, "PagesCount"))
            {
                BackendStore.Items(inventory, "Items").Add(item);
            }
            else
            {
                call.Store.PlaceItem(userId, item, true);
            }
            return BackendStore.Text(item, "Id");
        }

        /// <summary>
        /// Only an avatar the user has unlocked (in AvatarList) can be chosen.
        /// </summary>
        private static object SetAvatar(Call call)
        {
            JsonObject profile = call.Store.Profile(call.Int("userId"));
            string avatar = call.Str("avatar");
            if (profile == null || !BackendStore.Items(profile, "AvatarList").Any(a => a != null && a.ToString() == avatar))
            {
                return false;
            }
            profile["Avatar"] = avatar;
            return true;
        }
    }
}
