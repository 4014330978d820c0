// Stand-in for the game's backend server (not the real one). It answers the endpoints the game's
// services post to ("area/Controller/Method", a JSON object in, a JSON value or plain true/false/
// number out, an empty body for "nothing") from the data BackendStore keeps in memory. Logins hand
// out a session in the "Session" header; a request carrying a session that a later login replaced
// gets 401. More endpoint groups (e.g. a matchmaking stand-in) can be added with Register.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend
{
    public delegate object Handler(Call call);

    public sealed class BackendServer : LoopbackHttpServer
    {
        private readonly Dictionary<string, Handler> routes = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase);

        public BackendServer(BackendStore store, int port) : base(port)
        {
            Store = store;
            UserEndpoints.Register(this);
            ProfileEndpoints.Register(this);
            InventoryEndpoints.Register(this);
            MatchEndpoints.Register(this);
            ShopEndpoints.Register(this);
            ArchiveEndpoints.Register(this);
        }

        public BackendStore Store { get; private set; }

        public void Register(string path, Handler handler)
        {
            routes[path] = handler;
        }

        protected override void Answer(HttpListenerContext context)
        {
            int status = 200;
            string text = string.Empty;
            string path = context.Request.Url.AbsolutePath.Trim('/');
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Handler handler;
                if (path.Equals("help", StringComparison.OrdinalIgnoreCase))
                {
                    text = "Backend stand-in: " + routes.Count + " endpoints";
                }
                else if (!routes.TryGetValue(path, out handler))
                {
                    status = 404;
                    text = "No endpoint " + path;
                }
                else
                {
                    lock (Store)
                    {
                        string session = context.Request.Headers["Session"];
                        Call call = new Call(Store, string.IsNullOrEmpty(body) ? new JsonObject() : (JsonObject)JsonNode.Parse(body), session);
                        if (!string.IsNullOrEmpty(session) && call.SessionUserId == null)
                        {
                            status = 401;
                            text = "Session replaced by a later login";
                        }
                        else
                        {
                            text = Format(handler(call));
                            if (call.NewSession != null)
                            {
                                context.Response.Headers["Session"] = call.NewSession;
                            }
                        }
                    }
                }
            }
            catch (BadRequest e)
            {
                status = 400;
                text = e.Message;
            }
            catch (Exception e)
            {
                status = e is InvalidCastException || e is System.Text.Json.JsonException || e is FormatException ? 400 : 500;
                text = e.Message;
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static string Format(object result)
        {
            if (result == null)
            {
                return string.Empty;
            }
            if (result is bool)
            {
                return (bool)result ? "true" : "false";
            }
            if (result is JsonNode)
            {
                return ((JsonNode)result).ToJsonString();
            }
            if (result is string)
            {
                return JsonValue.Create((string)result).ToJsonString();
            }
            return Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public sealed class BadRequest : Exception
    {
        public BadRequest(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One request: its JSON fields and the user its session belongs to.
    /// </summary>
    public sealed class Call
    {
        public Call(BackendStore store, JsonObject body, string session)
        {
            Store = store;
            Body = body;
            SessionUserId = string.IsNullOrEmpty(session) ? null : store.SessionOwner(session);
        }

        public BackendStore Store { get; private set; }

        public JsonObject Body { get; private set; }

        public int? SessionUserId { get; private set; }

        /// <summary>
        /// Set by a login; sent back in the Session header.
        /// </summary>
        public string NewSession { get; set; }

        public JsonNode Node(string name)
        {
            JsonNode node;
            if (!Body.TryGetPropertyValue(name, out node))
            {
                throw new BadRequest("Missing field " + name);
            }
            return node;
        }

        public string Str(string name)
        {
            JsonNode node = Node(name);
            return node == null ? null : node.GetValue<string>();
        }

        public int Int(string name)
        {
            return Node(name).GetValue<int>();
        }

        public long Long(string name)
        {
            return Node(name).GetValue<long>();
        }

        public bool Bool(string name)
        {
            return Node(name).GetValue<bool>();
        }

        public JsonArray Array(string name)
        {
            return Node(name) as JsonArray ?? new JsonArray();
        }

        public JsonObject Object(string name)
        {
            return Node(name) as JsonObject;
        }
    }
}
