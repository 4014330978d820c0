// Stand-in for the game's backend server (not the real one): its database, held in memory. It
// starts from the data file (seed.json) and every call reads and changes these same documents, so
// what one call changes the next one sees. Field names are those of the client's models.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Galmetec.ServerEngine.Client.JsonFx;
using Galmetec.ServerEngine.Client.Model;

namespace Backend
{
    public sealed class BackendStore
    {
        // The client's reagent kinds, without None.
        public static readonly string[] ReagentTypes = Enum.GetNames(typeof(ReagentType)).Where(name => name != ReagentType.None.ToString()).ToArray();

        private readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
        private readonly Random random = new Random(7);

        private BackendStore(JsonObject data)
        {
            Data = data;
            foreach (string list in new[] { "Users", "Profiles", "Inventories", "ItemDefs", "RandomItemDefs", "Prices", "Codes", "Matches", "Rewards", "Transactions", "AchievementDefs" })
            {
                if (!(Data[list] is JsonArray))
                {
                    Data[list] = new JsonArray();
                }
            }
            // The bots' accounts the match host logs its bots in with (BotManager.GetDataBaseName:
            // the prefix, the hero, the level as two digits), made in the same order on every start,
            // so an id the host keeps for a bot's login stays its own.
            JsonObject bots = Data["BotAccounts"] as JsonObject;
            foreach (JsonNode hero in bots == null ? new JsonArray() : (JsonArray)bots["Heroes"])
            {
                for (int level = 0; level < Number(bots, "Levels"); level++)
                {
                    List("Users").Add(new JsonObject { ["UserId"] = (int)NextId("LastUserId"), ["Login"] = Text(bots, "Prefix") + hero + level.ToString("00"), ["Password"] = Text(bots, "Password"), ["UserStatus"] = "active" });
                }
            }
        }

        public JsonObject Data { get; private set; }

        public static BackendStore Load(string file)
        {
            return new BackendStore((JsonObject)JsonNode.Parse(File.ReadAllText(file)));
        }

        public JsonArray List(string name)
        {
            return (JsonArray)Data[name];
        }

        public IEnumerable<JsonObject> Objects(string list)
        {
            return List(list).OfType<JsonObject>();
        }

        public int Setting(string name, int fallback)
        {
            JsonObject settings = Data["Settings"] as JsonObject;
            return settings != null && settings[name] != null ? settings[name].GetValue<int>() : fallback;
        }

        public long NextId(string counter)
        {
            long next = Data[counter] == null ? 1 : Data[counter].GetValue<long>() + 1;
            Data[counter] = next;
            return next;
        }

        public static string Now()
        {
            return Date(DateTime.UtcNow);
        }

        public static string Date(DateTime time)
        {
            return "/Date(" + (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + ")/";
        }

        /// <summary>
        /// Read as the client's JsonReader reads a date; a missing one is DateTime.MinValue.
        /// </summary>
        public static DateTime ParseDate(JsonNode node)
        {
            return (DateTime)new JsonReader(node == null ? "null" : node.ToJsonString()).Deserialize(typeof(DateTime));
        }

        public static string Text(JsonNode node, string name)
        {
            JsonNode value = node == null ? null : node[name];
            return value == null ? null : value.ToString();
        }

        public static int Number(JsonNode node, string name)
        {
            JsonNode value = node == null ? null : node[name];
            return value == null ? 0 : value.GetValue<int>();
        }

        public static void Add(JsonObject target, string name, int amount)
        {
            target[name] = Number(target, name) + amount;
        }

        // Sessions

        public string OpenSession(int userId)
        {
            foreach (string old in sessions.Where(s => s.Value == userId).Select(s => s.Key).ToList())
            {
                sessions.Remove(old);
            }
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = userId;
            return token;
        }

        public int? SessionOwner(string token)
        {
            int userId;
            return sessions.TryGetValue(token, out userId) ? userId : (int?)null;
        }

        // Users, profiles, inventories

        public JsonObject User(int userId)
        {
            return Objects("Users").FirstOrDefault(u => Number(u, "UserId") == userId);
        }

        public JsonObject UserWhere(Func<JsonObject, bool> match)
        {
            return Objects("Users").FirstOrDefault(match);
        }

        /// <summary>
        /// The user as the client's User model sees it: without the password.
        /// </summary>
        public static JsonObject PublicUser(JsonObject user)
        {
            JsonObject copy = (JsonObject)user.DeepClone();
            copy.Remove("Password");
            return copy;
        }

        public static JsonObject RefusedUser()
        {
            return new JsonObject { ["UserId"] = -1 };
        }

        public JsonObject Profile(int userId)
        {
            return Objects("Profiles").FirstOrDefault(p => Number(p, "UserId") == userId);
        }

        public JsonObject Inventory(int userId)
        {
            JsonObject inventory = Objects("Inventories").FirstOrDefault(i => Number(i, "UserId") == userId);
            if (inventory == null && User(userId) != null)
            {
                inventory = new JsonObject { ["UserId"] = userId, ["PagesCount"] = 1, ["Items"] = new JsonArray(), ["OverflowItems"] = new JsonArray() };
                List("Inventories").Add(inventory);
            }
            return inventory;
        }

        public static JsonArray Items(JsonObject inventory, string list)
        {
            if (!(inventory[list] is JsonArray))
            {
                inventory[list] = new JsonArray();
            }
            return (JsonArray)inventory[list];
        }

        /// <summary>
        /// The profile with its inventory, as the client's UserProfile reads it.
        /// </summary>
        public JsonObject FullProfile(int userId)
        {
            JsonObject profile = Profile(userId);
            if (profile == null)
            {
                return null;
            }
            JsonObject copy = (JsonObject)profile.DeepClone();
            copy["Inventory"] = Inventory(userId).DeepClone();
            return copy;
        }

        public JsonObject Character(int userId, string defId)
        {
            JsonObject profile = Profile(userId);
            return profile == null ? null : Items(profile, "Characters").OfType<JsonObject>().FirstOrDefault(c => Text(c, "DefId") == defId);
        }

        // Reagents: a price in reagents is paid in each of the six kinds.

        public JsonArray Reagents(int userId)
        {
            JsonObject profile = Profile(userId);
            JsonArray reagents = Items(profile, "Reagents");
            foreach (string type in ReagentTypes)
            {
                if (!reagents.OfType<JsonObject>().Any(r => Text(r, "Type") == type))
                {
                    reagents.Add(new JsonObject { ["Type"] = type, ["Quantity"] = 0 });
                }
            }
            return reagents;
        }

        public void AddReagent(int userId, string type, int quantity)
        {
            JsonObject reagent = Reagents(userId).OfType<JsonObject>().First(r => Text(r, "Type") == type);
            Add(reagent, "Quantity", quantity);
        }

        public JsonArray AddEachReagent(int userId, int quantity)
        {
            JsonArray gained = new JsonArray();
            foreach (string type in ReagentTypes)
            {
                AddReagent(userId, type, quantity);
                gained.Add(new JsonObject { ["Type"] = type, ["Quantity"] = quantity });
            }
            return gained;
        }

        public bool CanPayEachReagent(int userId, int quantity)
        {
            return Reagents(userId).OfType<JsonObject>().All(r => Number(r, "Quantity") >= quantity);
        }

        // Items

        public JsonObject ItemDef(string gameId)
        {
            return Objects("ItemDefs").Concat(Objects("RandomItemDefs")).FirstOrDefault(d => Text(d, "GameId") == gameId);
        }

        public JsonObject NewItem(string defId)
        {
            JsonObject def = ItemDef(defId);
            return new JsonObject
            {
                ["Id"] = "item-" + NextId("LastItemId"),
                ["DefId"] = defId,
                ["Tier"] = Number(def, "Tier"),
                ["PrefixName"] = new JsonArray(),
                ["SuffixName"] = "None",
                ["PageNo"] = 0,
                ["PosX"] = 0,
                ["PosY"] = 0,
                ["SizeX"] = Math.Max(1, Number(def, "SizeX")),
                ["SizeY"] = Math.Max(1, Number(def, "SizeY")),
                ["Type"] = Text(def, "Type") ?? Text(def, "BodyPart"),
                ["Quantity"] = 1
            };
        }

        /// <summary>
        /// Puts the item on the first page spot it fits, or in the overflow (page -1) when allowed;
        /// false when it fits nowhere.
        /// </summary>
        public bool PlaceItem(int userId, JsonObject item, bool overflowAllowed)
        {
            JsonObject inventory = Inventory(userId);
            JsonArray items = Items(inventory, "Items");
            int width = Number(item, "SizeX"), height = Number(item, "SizeY");
            for (int page = 0; page < Number(inventory, "PagesCount"); page++)
            {
                bool[,] taken = new bool[EquipmentPage.Columns, EquipmentPage.Rows];
                foreach (JsonObject other in items.OfType<JsonObject>().Where(i => Number(i, "PageNo") == page))
                {
                    for (int x = Number(other, "PosX"); x < Math.Min(EquipmentPage.Columns, Number(other, "PosX") + Math.Max(1, Number(other, "SizeX"))); x++)
                    {
                        for (int y = Number(other, "PosY"); y < Math.Min(EquipmentPage.Rows, Number(other, "PosY") + Math.Max(1, Number(other, "SizeY"))); y++)
                        {
                            taken[x, y] = true;
                        }
                    }
                }
                for (int y = 0; y + height <= EquipmentPage.Rows; y++)
                {
                    for (int x = 0; x + width <= EquipmentPage.Columns; x++)
                    {
                        bool free = true;
                        for (int i = x; i < x + width && free; i++)
                        {
                            for (int j = y; j < y + height && free; j++)
                            {
                                free = !taken[i, j];
                            }
                        }
                        if (free)
                        {
                            item["PageNo"] = page;
                            item["PosX"] = x;
                            item["PosY"] = y;
                            items.Add(item);
                            return true;
                        }
                    }
                }
            }

            if (!overflowAllowed)
            {
                return false;
            }
            item["PageNo"] = -1;
            Items(inventory, "OverflowItems").Add(item);
            return true;
        }

        /// <summary>
        /// Takes the item out of the pages or the overflow; null when the user has no such item.
        /// </summary>
        public JsonObject TakeItem(int userId, string itemId)
        {
            JsonObject inventory = Inventory(userId);
            foreach (string list in new[] { "Items", "OverflowItems" })
            {
                JsonArray items = Items(inventory, list);
                JsonObject item = items.OfType<JsonObject>().FirstOrDefault(i => Text(i, "Id") == itemId);
                if (item != null)
                {
                    items.Remove(item);
                    return item;
                }
            }
            return null;
        }

        public bool OwnsItemDef(int userId, string defId)
        {
            JsonObject inventory = Inventory(userId);
            if (Items(inventory, "Items").Concat(Items(inventory, "OverflowItems")).Any(i => Text(i, "DefId") == defId))
            {
                return true;
            }
            return Items(Profile(userId), "Characters").OfType<JsonObject>()
                .SelectMany(c => Items(c, "ItemSlots").OfType<JsonObject>())
                .Any(s => s["BindedItem"] != null && Text(s["BindedItem"], "DefId") == defId);
        }

        public JsonObject NewCharacter(string defId)
        {
            JsonArray proficiencies = new JsonArray();
            foreach (string type in new[] { "Item", "Skill", "Stats" })
            {
                proficiencies.Add(new JsonObject { ["Type"] = type, ["Points"] = 0 });
            }
            JsonArray upgrades = new JsonArray();
            for (int i = 0; i < 3; i++)
            {
                upgrades.Add(new JsonObject { ["SkillDefId"] = defId + "_skill" + i, ["Values"] = new JsonArray(2, 2, 2) });
            }
            return new JsonObject
            {
                ["DefId"] = defId, ["IsUnlocked"] = true, ["Exp"] = 0, ["NextLevelProgressPercentage"] = 0, ["Level"] = 1,
                ["PicksCount"] = 0, ["TotalKills"] = 0, ["TotalWins"] = 0, ["TotalDeaths"] = 0,
                ["ItemSlots"] = new JsonArray(), ["Proficiencies"] = proficiencies, ["SkillUpgrades"] = upgrades
            };
        }

        public int Roll(int below)
        {
            return random.Next(below);
        }

        /// <summary>
        /// The highest level whose required experience (UserProfile.GetAccountLevelExpRequired or
        /// GetCharacterLevelExpRequired) the experience reaches.
        /// </summary>
        public static int LevelFor(int experience, Func<int, int> required)
        {
            int level = 1;
            while (required(level + 1) <= experience)
            {
                level++;
            }
            return level;
        }
    }
}
