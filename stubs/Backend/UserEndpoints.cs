// Stand-in for the game's backend server (not the real one): user/User/* (accounts and logins)
// and achievement/Achievement/* (the achievements there are, a user's progress).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class UserEndpoints
    {
        public static void Register(BackendServer server)
        {
            server.Register("user/User/LoginByDevice", c => Login(c, c.Store.UserWhere(u => BackendStore.Items(u, "DevicesList").Any(d => d != null && d.ToString() == c.Str("deviceId")))));
            server.Register("user/User/LoginByGameCenterId", c => Login(c, FindBy(c, "GameCenterId", c.Str("gameCenterId"))));
            server.Register("user/User/LoginByGooglePlayId", c => Login(c, FindBy(c, "GooglePlayId", c.Str("googlePlayId"))));
            server.Register("user/User/Login", c =>
            {
                JsonObject user = FindBy(c, "Login", c.Str("login"));
                return Login(c, user != null && BackendStore.Text(user, "Password") == c.Str("password") ? user : null);
            });
            server.Register("user/User/AddUser", AddUser);
            server.Register("user/User/IsUsernameExist", c => FindBy(c, "Username", c.Str("username"), true) != null);
            server.Register("user/User/SetUsername", SetUsername);
            server.Register("user/User/SetGameCenterId", c => SetField(c, "GameCenterId", c.Str("gameCenterId")));
            server.Register("user/User/SetGooglePlayId", c => SetField(c, "GooglePlayId", c.Str("googlePlayId")));
            server.Register("user/User/IsGameCenterIDExist", c => FindBy(c, "GameCenterId", c.Str("gameCenterId")) != null);
            server.Register("user/User/IsGooglePlayIdExist", c => FindBy(c, "GooglePlayId", c.Str("googlePlayId")) != null);
            server.Register("user/User/IsUserDeviceIDExist", c =>
            {
                var wanted = c.Array("deviceIds").Where(d => d != null).Select(d => d.ToString()).ToList();
                return c.Store.UserWhere(u => BackendStore.Items(u, "DevicesList").Any(d => d != null && wanted.Contains(d.ToString()))) != null;
            });
            server.Register("user/User/GetUserIdByLogin", c =>
            {
                string login = c.Str("login");
                JsonObject user = FindBy(c, "Login", login, true) ?? FindBy(c, "Username", login, true);
                return user == null ? -1 : BackendStore.Number(user, "UserId");
            });
            server.Register("user/User/GetUsername", c => BackendStore.Text(c.Store.User(c.Int("userId")), "Username"));
            server.Register("user/User/PingUser", c => c.SessionUserId == c.Int("userId"));
            server.Register("user/User/SetAchievementProgress", SetAchievementProgress);
            server.Register("achievement/Achievement/GetAllAchievements", c => c.Store.List("AchievementDefs").DeepClone());
            server.Register("achievement/Achievement/GetUserAchievements", c =>
            {
                JsonObject user = c.Store.User(c.Int("userId"));
                return user == null ? null : BackendStore.Items(user, "UserAchievements").DeepClone();
            });
        }

        private static JsonObject FindBy(Call call, string field, string value, bool ignoreCase = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return call.Store.UserWhere(u => string.Equals(BackendStore.Text(u, field), value, comparison));
        }

        /// <summary>
        /// A found user logs in with a new session; anyone else gets the refused user (UserId -1).
        /// </summary>
        private static object Login(Call call, JsonObject user)
        {
            if (user == null || BackendStore.Text(user, "UserStatus") == "banned")
            {
                return BackendStore.RefusedUser();
            }
            user["LastLoginAt"] = BackendStore.Now();
            call.NewSession = call.Store.OpenSession(BackendStore.Number(user, "UserId"));
            return BackendStore.PublicUser(user);
        }

        private static object AddUser(Call call)
        {
            JsonObject user = (JsonObject)(call.Object("user") ?? new JsonObject()).DeepClone();
            user["UserId"] = (int)call.Store.NextId("LastUserId");
            user["CreatedAt"] = BackendStore.Now();
            user["LastLoginAt"] = BackendStore.Now();
            user["UserStatus"] = "active";
            call.Store.List("Users").Add(user);
            return BackendStore.PublicUser(user);
        }

        /// <summary>
        /// A refused name is answered with the user whose Username is the reason.
        /// </summary>
        private static object SetUsername(Call call)
        {
            JsonObject user = call.Store.User(call.Int("userId"));
            if (user == null)
            {
                return null;
            }
            string name = call.Str("username");
            string refusal = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                refusal = "INVALID_NAME_NULL_OR_EMPTY";
            }
            else if (name.Length < call.Store.Setting("MinUsernameLength", 3))
            {
                refusal = "INVALID_NAME_TOO_SHORT";
            }
            else if (name.Length > call.Store.Setting("MaxUsernameLength", 16))
            {
                refusal = "INVALID_NAME_TOO_LONG";
            }
            else if (!name.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
            {
                refusal = "INVALID_NAME_WRONG_CHARACTERS";
            }
            if (refusal != null)
            {
                JsonObject refused = BackendStore.PublicUser(user);
                refused["Username"] = refusal;
                return refused;
            }

            user["Username"] = name;
            JsonObject profile = call.Store.Profile(BackendStore.Number(user, "UserId"));
            if (profile != null)
            {
                profile["Username"] = name;
            }
            return BackendStore.PublicUser(user);
        }

        private static object SetField(Call call, string field, string value)
        {
            JsonObject user = call.Store.User(call.Int("userId"));
            if (user == null)
            {
                return null;
            }
            user[field] = value;
            return BackendStore.PublicUser(user);
        }

        private static object SetAchievementProgress(Call call)
        {
            JsonObject user = call.Store.User(call.Int("userId"));
            if (user == null)
            {
                return false;
            }
            string defId = call.Str("achievementDefId");
            JsonObject def = call.Store.Objects("AchievementDefs").FirstOrDefault(d => BackendStore.Text(d, "Id") == defId);
            JsonArray achievements = BackendStore.Items(user, "UserAchievements");
            JsonObject achievement = achievements.OfType<JsonObject>().FirstOrDefault(a => BackendStore.Text(a, "AchievementDefID") == defId);
            if (achievement == null)
            {
                achievement = new JsonObject { ["AchievementDefID"] = defId, ["MaxProgress"] = BackendStore.Number(def, "MaxProgress") };
                achievements.Add(achievement);
            }
            achievement["Progres"] = call.Int("progress");
            return true;
        }
    }
}
