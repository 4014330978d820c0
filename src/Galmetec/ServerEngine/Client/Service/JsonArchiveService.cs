/*
 * Wraps the JSON archive endpoints as blocking calls that store, fetch and apply JSON documents by
 * version signature. Each method serializes its parameters with the shared settings, sends them to
 * ServiceSettings.URL plus a jsonArchive path, and either parses a true/false reply or
 * deserializes one or more JsonArchive objects. Archive lookups give null when the reply is empty
 * or null, while flag replies are parsed without that check. CheckVersion posts to a fixed system
 * URL with this class's version string and type name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using Galmetec.ServerEngine.Client.JsonFx;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Communication;

namespace Galmetec.ServerEngine.Client.Service
{
    public class JsonArchiveService
    {
        /// <summary>
        /// CheckVersion repeats this value as a literal instead of reading the field, so a version
        /// change must be made in both places.
        /// </summary>
        public readonly string Version = "1.0.0";

        /// <summary>
        /// Configured in the constructor and reused by every request method except CheckVersion.
        /// </summary>
        private JsonWriterSettings jsonWriterSettings;
        
        public JsonArchiveService()
        {
            jsonWriterSettings = new JsonWriterSettings();
            // Writes dates as whole milliseconds since 1970-01-01 UTC, so 1970-01-01T00:00:01Z
            // becomes \/Date(1000)\/. Local and Unspecified values are converted from local time
            // first, and fractions of a millisecond are truncated toward zero.
            jsonWriterSettings.DateTimeSerializer = delegate(JsonWriter x, DateTime value) {
                DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0);
                TimeSpan span = new TimeSpan(value.ToUniversalTime().Ticks - offset.Ticks);
                long timestamp = (long)span.TotalMilliseconds;
                x.Write(@"\/Date(" + timestamp + @")\/");
            };
        }

        /// <summary>
        /// The JSON text travels as an ordinary string value under "json", next to
        /// "versionSignature".
        /// </summary>
        public Boolean InsertJson(String json,String versionSignature)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/InsertJson");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { json, versionSignature });
    
            string response = communication.SendAndRecive(sb.ToString());
            // Boolean.Parse throws FormatException on empty or non-boolean text and
            // ArgumentNullException on null.
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Same body and reply handling as InsertJson, sent to the replace endpoint.
        /// </summary>
        public Boolean ReplaceJson(String json,String versionSignature)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/ReplaceJson");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { json, versionSignature });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Returns the archive stored for that signature, or null when the reply is empty or null.
        /// </summary>
        public JsonArchive GetJsonByVersion(String versionSignature)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/GetJsonByVersion");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { versionSignature });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            // The cast throws InvalidCastException if the reader yields another type.
            JsonArchive result = (JsonArchive)r.Deserialize(typeof(JsonArchive));
            return result;
        }

        /// <summary>
        /// Takes no arguments. The body is still written, as an empty object.
        /// </summary>
        public JsonArchive GetLatestJson()
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/GetLatestJson");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            // An anonymous type with no members serializes to {}, so the server always gets a JSON
            // body.
            w.Write(new {  });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            JsonArchive result = (JsonArchive)r.Deserialize(typeof(JsonArchive));
            return result;
        }

        /// <summary>
        /// Returns null when the reply is empty, not an empty list.
        /// </summary>
        public List<JsonArchive> GetAllJsonArchives()
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/GetAllJsonArchives");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new {  });
    
            string response = communication.SendAndRecive(sb.ToString());
            if(string.IsNullOrEmpty(response))
                return null;

            JsonReader r = new JsonReader(response);
            // The result is cast to JsonArchive[] and copied into a new list. A null value makes
            // the List constructor throw ArgumentNullException.
            List<JsonArchive> result = new List<JsonArchive>((JsonArchive[])r.Deserialize(typeof(List<JsonArchive>)));
            return result;
        }

        /// <summary>
        /// Sends the given JSON text and parses a true/false reply with no empty check.
        /// </summary>
        public Boolean UpdateDbFromJson(String json)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/UpdateDbFromJson");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { json });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Sends {} and parses a true/false reply. Empty text throws.
        /// </summary>
        public Boolean UpdateDbFromLatestJson()
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/UpdateDbFromLatestJson");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new {  });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

        /// <summary>
        /// Same as UpdateDbFromJson, except the archive is named by its signature instead of being
        /// sent in full.
        /// </summary>
        public Boolean UpdateDbFromJsonByVersion(String versionSignature)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
            communication.SetUrl(ServiceSettings.URL + "jsonArchive/JsonArchive/UpdateDbFromJsonByVersion");

            StringBuilder sb = new StringBuilder();
            JsonWriter w = new JsonWriter(sb, jsonWriterSettings);
            w.Write(new { versionSignature });
    
            string response = communication.SendAndRecive(sb.ToString());
            Boolean result = Boolean.Parse(response);
            return result;
        }

		/// <summary>
		/// Posts to a fixed URL rather than ServiceSettings.URL, and uses the static serializer
		/// without jsonWriterSettings.
		/// </summary>
		public Boolean CheckVersion()
		{
			string url = "https://server.example:8082/system/CheckVersion";
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();
			communication.SetUrl(url);
			string systemWideVersion = "1.0.0";
			// The assembly-qualified name carries the assembly version, so a rebuild with a new
			// version sends a different name.
			string classVersion = typeof(JsonArchiveService).AssemblyQualifiedName;
			string requestStr = JsonWriter.Serialize(new { version = systemWideVersion, qualifiedName = classVersion });
			string response = communication.SendAndRecive(requestStr);
			Boolean returnValue = Boolean.Parse(response);
			return returnValue;
		}
    }
}
