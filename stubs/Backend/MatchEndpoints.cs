// Stand-in for the game's backend server (not the real one): match/Match/* and headlessMatch/Match/*
// (match records; a finished match updates its players' profiles and leaves each a reward),
// userMatches/UserMatches/* (history, bonus reagents), scoreboard/Scoreboard/* and
// characterRotation/CharacterRotation/*.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Galmetec.ServerEngine.Client.Model;

namespace Backend
{
    public static class MatchEndpoints
    {
        public static void Register(BackendServer server)
        {
            foreach (string area in new[] { "match/Match/", "headlessMatch/Match/" })
            {
                server.Register(area + "StartMatch", StartMatch);
                server.Register(area + "UpdateMatch", UpdateMatch);
            }
            server.Register("match/Match/GetReward", c =>
            {
                JsonObject reward = c.Store.Objects("Rewards").FirstOrDefault(r => BackendStore.Text(r, "MatchId") == c.Long("matchId").ToString() && BackendStore.Number(r, "UserId") == c.Int("userId"));
                return reward == null ? null : reward.DeepClone();
            });

            const string U = "userMatches/UserMatches/";
            server.Register(U + "GetLastUserMatch", c =>
            {
                JsonObject match = MatchesOf(c, c.Int("userId")).FirstOrDefault();
                return match == null ? null : match.DeepClone();
            });
            server.Register(U + "ReturnLastUserMatches", c =>
            {
                int perPage = c.Store.Setting("MatchesPerPage", 10);
                return new JsonArray(MatchesOf(c, c.Int("userId")).Skip(Math.Max(0, c.Int("page")) * perPage).Take(perPage).Select(m => m.DeepClone()).ToArray());
            });
            server.Register(U + "AddBonusReagents", AddBonusReagents);

            const string S = "scoreboard/Scoreboard/";
            server.Register(S + "GetScoreboardTopByRank", c =>
            {
                string rankField = c.Bool("isSolo") ? "Rank" : "TeamRank";
                return Top(c, c.Store.Objects("Profiles").Where(p => BackendStore.Number(p, rankField) == c.Int("rank")), p => BackendStore.Number(p["OverallMatchStatistics"], "TotalWins"));
            });
            server.Register(S + "GetCharacterWinsScoreboardTop", c => Top(c, c.Store.Objects("Profiles"), p => CharacterStat(p, c.Str("characterDefId"), "TotalWins")));
            server.Register(S + "GetCharacterKillsScoreboardTop", c => Top(c, c.Store.Objects("Profiles"), p => CharacterStat(p, c.Str("characterDefId"), "TotalKills")));

            server.Register("characterRotation/CharacterRotation/GetCurrentRotation", c =>
            {
                JsonArray all = c.Store.Data["Rotation"] as JsonArray ?? new JsonArray();
                int size = Math.Min(all.Count, c.Store.Setting("RotationSize", 5));
                int week = (int)((DateTime.UtcNow - new DateTime(2000, 1, 3)).TotalDays / 7);
                JsonArray characters = new JsonArray();
                for (int i = 0; i < size; i++) characters.Add(all[(week * size + i) % all.Count].DeepClone());
                return new JsonObject { ["Characters"] = characters };
            });
        }

        private static IOrderedEnumerable<JsonObject> MatchesOf(Call call, int userId)
        {
            return call.Store.Objects("Matches")
                .Where(m => BackendStore.Items(m, "UserStats").OfType<JsonObject>().Any(s => BackendStore.Number(s, "UserId") == userId))
                .OrderByDescending(m => m["MatchId"].GetValue<long>());
        }

        private static object StartMatch(Call call)
        {
            JsonObject match = (JsonObject)call.Object("match").DeepClone();
            long id = call.Store.NextId("LastMatchId");
            match["MatchId"] = id;
            foreach (JsonObject stat in BackendStore.Items(match, "UserStats").OfType<JsonObject>())
            {
                stat["MatchId"] = id;
            }
            call.Store.List("Matches").Add(match);
            return match.DeepClone();
        }

        /// <summary>
        /// Stores the match; the first update with a winner settles it: each registered player's
        /// totals, character, experience, reagents and rank, and a reward to fetch (with the plunder
        /// and the mysterious chest a win may roll).
        /// </summary>
        private static object UpdateMatch(Call call)
        {
            JsonObject update = (JsonObject)call.Object("match").DeepClone();
            long id = update["MatchId"].GetValue<long>();
            JsonObject stored = call.Store.Objects("Matches").FirstOrDefault(m => m["MatchId"].GetValue<long>() == id);
            if (stored == null)
            {
                return null;
            }
            bool settled = stored["Settled"] != null;
            call.Store.List("Matches").Remove(stored);
            update["Settled"] = settled;
            call.Store.List("Matches").Add(update);

            string winner = BackendStore.Text(update, "WinnerTeam");
            if (!settled && !string.IsNullOrEmpty(winner) && winner != "None")
            {
                update["Settled"] = true;
                foreach (JsonObject stat in BackendStore.Items(update, "UserStats").OfType<JsonObject>())
                {
                    Settle(call, update, stat);
                }
            }
            JsonObject reply = (JsonObject)update.DeepClone();
            reply.Remove("Settled");
            return reply;
        }

        private static void Settle(Call call, JsonObject match, JsonObject stat)
        {
            int userId = BackendStore.Number(stat, "UserId");
            JsonObject profile = call.Store.Profile(userId);
            if (profile == null)
            {
                return;
            }
            bool win = stat["IsWin"] != null && stat["IsWin"].GetValue<bool>();
            bool isTeam = stat["IsTeam"] != null && stat["IsTeam"].GetValue<bool>();
            int kills = BackendStore.Number(stat, "Kills");

            BackendStore.Add(profile, "MatchCount", 1);
            JsonObject totals = profile["OverallMatchStatistics"] as JsonObject ?? (JsonObject)(profile["OverallMatchStatistics"] = new JsonObject());
            BackendStore.Add(totals, "TotalWins", win ? 1 : 0);
            BackendStore.Add(totals, "TotalKills", kills);
            BackendStore.Add(totals, "TotalDeaths", BackendStore.Number(stat, "Deaths"));
            JsonArray maps = BackendStore.Items(totals, "GamesPlayedOnMap");
            JsonObject map = maps.OfType<JsonObject>().FirstOrDefault(m => BackendStore.Text(m, "MapName") == BackendStore.Text(match, "Map"));
            if (map == null)
            {
                map = new JsonObject { ["MapName"] = BackendStore.Text(match, "Map"), ["MatchesCount"] = 0 };
                maps.Add(map);
            }
            BackendStore.Add(map, "MatchesCount", 1);
            int minutes = (int)(BackendStore.ParseDate(match["FinishedAt"]) - BackendStore.ParseDate(match["StartedAt"])).TotalMinutes;
            BackendStore.Add(profile, "TimePlayedInMinutes", Math.Max(0, minutes));

            int experience = call.Store.Setting("MatchExperience", 100) + (win ? call.Store.Setting("WinExperience", 50) : 0) + 5 * kills;
            JsonObject character = call.Store.Character(userId, BackendStore.Text(stat, "Character"));
            if (character != null)
            {
                BackendStore.Add(character, "PicksCount", 1);
                BackendStore.Add(character, "TotalKills", kills);
                BackendStore.Add(character, "TotalDeaths", BackendStore.Number(stat, "Deaths"));
                BackendStore.Add(character, "TotalWins", win ? 1 : 0);
                BackendStore.Add(character, "Exp", experience);
                character["Level"] = BackendStore.LevelFor(BackendStore.Number(character, "Exp"), UserProfile.GetCharacterLevelExpRequired);
            }
            BackendStore.Add(profile, "AccountExperience", experience);
            profile["AccountLevel"] = BackendStore.LevelFor(BackendStore.Number(profile, "AccountExperience"), UserProfile.GetAccountLevelExpRequired);

            // Ranks count down from MinRank to MaxRank; the rank's Requirement wins in a row move
            // up one, a loss starts the run again. Unranked (-1) players enter at MinRank.
            string rankField = isTeam ? "TeamRank" : "Rank";
            string runField = isTeam ? "TeamWinInRow" : "WinInRow";
            int rank = BackendStore.Number(profile, rankField);
            if (rank < 1)
            {
                rank = UserProfile.MinRank;
            }
            int run = win ? BackendStore.Number(profile, runField) + 1 : 0;
            if (run >= call.Store.Setting("WinsToRankUp", 3) && rank > UserProfile.MaxRank)
            {
                rank--;
                run = 0;
            }
            profile[rankField] = rank;
            profile[runField] = run;

            JsonArray spoils = call.Store.AddEachReagent(userId, win ? 20 : 10);
            BackendStore.Add(profile, "TotalCrownsEarned", (win ? 20 : 10) * BackendStore.ReagentTypes.Length);
            JsonObject plunder = win ? Loot(call, userId, "PlunderChance") : null;
            JsonObject chest = win ? Loot(call, userId, "MysteriousChestChance") : null;
            call.Store.List("Rewards").Add(new JsonObject
            {
                ["MatchId"] = match["MatchId"].GetValue<long>(), ["UserId"] = userId, ["Experience"] = experience, ["SpoilsOfWar"] = spoils, ["Plunder"] = plunder,
                ["MysteriousChestRolled"] = new JsonObject { ["IsRolled"] = chest != null, ["ItemRolled"] = chest }, ["IsTeam"] = isTeam, ["Rank"] = rank, ["WinInRow"] = run
            });
        }

        /// <summary>
        /// Rolls the chance (in percent, a setting) of a loot; one rolled is an item drawn from the
        /// item definitions but the heroes' skins, put in the inventory or its overflow. Null when
        /// nothing is rolled.
        /// </summary>
        private static JsonObject Loot(Call call, int userId, string chance)
        {
            var pool = call.Store.Objects("ItemDefs").Where(d => d["GameCharId"] == null).ToList();
            if (pool.Count == 0 || call.Store.Roll(100) >= call.Store.Setting(chance, 0))
            {
                return null;
            }
            JsonObject item = call.Store.NewItem(BackendStore.Text(pool[call.Store.Roll(pool.Count)], "GameId"));
            call.Store.PlaceItem(userId, item, true);
            return (JsonObject)item.DeepClone();
        }

        /// <summary>
        /// Each bonus type can be taken once a match, by a player of that match.
        /// </summary>
        private static object AddBonusReagents(Call call)
        {
            long matchId = call.Long("matchId");
            int userId = call.Int("userId");
            string key = matchId + "/" + userId + "/" + call.Int("bonusType");
            JsonArray taken = call.Store.Data["BonusesTaken"] as JsonArray ?? (JsonArray)(call.Store.Data["BonusesTaken"] = new JsonArray());
            if (taken.Any(t => t.ToString() == key) || !MatchesOf(call, userId).Any(m => m["MatchId"].GetValue<long>() == matchId))
            {
                return false;
            }
            taken.Add(key);
            call.Store.AddEachReagent(userId, call.Store.Setting("BonusReagents", 5));
            return true;
        }

        private static int CharacterStat(JsonObject profile, string defId, string field)
        {
            JsonObject character = BackendStore.Items(profile, "Characters").OfType<JsonObject>().FirstOrDefault(c => BackendStore.Text(c, "DefId") == defId);
            return BackendStore.Number(character, field);
        }

        private static JsonArray Top(Call call, System.Collections.Generic.IEnumerable<JsonObject> profiles, Func<JsonObject, int> score)
        {
            return new JsonArray(profiles.OrderByDescending(score).Take(call.Store.Setting("ScoreboardSize", 100)).Select(p => (JsonNode)ProfileEndpoints.Dto(p, score(p))).ToArray());
        }
    }
}
