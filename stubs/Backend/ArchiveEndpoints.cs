// Stand-in for the game's backend server (not the real one): jsonArchive/JsonArchive/* (stored
// versions of the game's setup data, one of which is the current one).
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public static class ArchiveEndpoints
    {
        public static void Register(BackendServer server)
        {
            const string A = "jsonArchive/JsonArchive/";
            server.Register(A + "InsertJson", c =>
            {
                if (Find(c, c.Str("versionSignature")) != null) return false;
                c.Store.List("Archives").Add(new JsonObject
                {
                    ["Id"] = (int)c.Store.NextId("LastArchiveId"), ["VersionSignature"] = c.Str("versionSignature"),
                    ["Json"] = c.Str("json"), ["CreatedAt"] = BackendStore.Now()
                });
                return true;
            });
            server.Register(A + "ReplaceJson", c =>
            {
                JsonObject archive = Find(c, c.Str("versionSignature"));
                if (archive == null) return false;
                archive["Json"] = c.Str("json");
                return true;
            });
            server.Register(A + "GetJsonByVersion", c => Copy(Find(c, c.Str("versionSignature"))));
            server.Register(A + "GetLatestJson", c => Copy(c.Store.Objects("Archives").LastOrDefault()));
            server.Register(A + "GetAllJsonArchives", c => c.Store.List("Archives").DeepClone());
            server.Register(A + "UpdateDbFromJson", c => Use(c, c.Str("json")));
            server.Register(A + "UpdateDbFromLatestJson", c =>
            {
                JsonObject latest = c.Store.Objects("Archives").LastOrDefault();
                return latest != null && Use(c, BackendStore.Text(latest, "Json"));
            });
            server.Register(A + "UpdateDbFromJsonByVersion", c =>
            {
                JsonObject archive = Find(c, c.Str("versionSignature"));
                return archive != null && Use(c, BackendStore.Text(archive, "Json"));
            });
        }

        private static JsonObject Find(Call call, string version)
        {
            return call.Store.Objects("Archives").FirstOrDefault(a => BackendStore.Text(a, "VersionSignature") == version);
        }

        private static JsonNode Copy(JsonObject archive)
        {
            return archive == null ? null : archive.DeepClone();
        }

        /// <summary>
        /// Makes the setup data current; it must be JSON.
        /// </summary>
        private static bool Use(Call call, string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }
            try
            {
                JsonNode.Parse(json);
            }
            catch (System.Text.Json.JsonException)
            {
                return false;
            }
            call.Store.Data["CurrentInitData"] = json;
            return true;
        }
    }
}
