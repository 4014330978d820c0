// Stand-in for the game's backend server (not the real one): jsonArchive/JsonArchive/UpdateDbFromJson
// (makes the game's setup data current).
using System.Text.Json.Nodes;

namespace Backend
{
    public static class ArchiveEndpoints
    {
        public static void Register(BackendServer server)
        {
            server.Register("jsonArchive/JsonArchive/UpdateDbFromJson", c => Use(c, c.Str("json")));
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
