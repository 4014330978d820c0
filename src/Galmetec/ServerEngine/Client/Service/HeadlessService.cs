/*
 * Client-side calls for headless account actions on a remote server: reading matchmaking ratings,
 * setting skill confidence or rating for each of four queue kinds, looking up bound items, and
 * checking the client version. Each method creates a communication object, sets the URL before
 * sending, serializes its arguments into one JSON object whose keys are the argument names, and
 * sends it synchronously. Methods that return data map a null or empty reply to null and otherwise
 * deserialize it. The bool methods parse the reply text directly.
 */
#define UNITY_FIX_CA_MATRIX
namespace Galmetec.ServerEngine.Client.Service
{
	using System.Text;
	using Galmetec.ServerEngine.Client.Communication;
    using Galmetec.ServerEngine.Client.JsonFx;
	using Galmetec.ServerEngine.Client.Model;
	using System.Collections.Generic;
	using System;

	public class HeadlessService	
	{
		
	#region Properties

		public readonly string Version = string.Empty;
		private JsonWriterSettings jsonWriterSettings;

	#endregion



	#region Constructor

		public HeadlessService()
		{
			jsonWriterSettings = new JsonWriterSettings();
			// The instance methods write through these settings, so any DateTime in a payload is
			// sent as UTC milliseconds since the Unix epoch inside \/Date(n)\/. CheckVersion uses
			// the static serializer and not these settings.
			jsonWriterSettings.DateTimeSerializer = (x,value) => {
			    var ts=value.ToUniversalTime()-new System.DateTime(1970,1,1);
			    var time=(long) ts.TotalMilliseconds;
			    x.Write(@"\/Date("+time+@")\/");
            };
		}

	#endregion


		public MatchMatchingStatsDTO GetMatchMatchingRatings(int userId)
		{
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

			communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/GetMatchMatchingRatings");

			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            // The body is {"userId": n}. The key comes from the parameter name.
            writer.Write(new { userId });

			string response = communication.SendAndRecive(sb.ToString());

			// An empty or null reply is treated as "no data" and yields null, so callers must
			// check for null before using the stats.
			if (string.IsNullOrEmpty(response))
			{
				return null;
			}

			JsonReader reader = new JsonReader(response);
			MatchMatchingStatsDTO outObject = (MatchMatchingStatsDTO)reader.Deserialize(typeof(MatchMatchingStatsDTO));

			return outObject;
		}

        /// <summary>
        /// The eight setters that follow differ only in the action path. Each sends {"userId": ...,
        /// "value": ...}, so the parameter names must stay userId and value to keep the keys the
        /// server reads.
        /// </summary>
        public bool SetSkillConfidence_NonRankedSolo(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillConfidence_NonRankedSolo");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            // Boolean.Parse throws on a null reply and on any text other than true or false
            // (case-insensitive, surrounding whitespace allowed). Unlike the getters, these
            // setters have no null path, so a failed call surfaces as an exception.
            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillConfidence_NonRankedTeam(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillConfidence_NonRankedTeam");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillConfidence_RankedSolo(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillConfidence_RankedSolo");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillConfidence_RankedTeam(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillConfidence_RankedTeam");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillRating_NonRankedSolo(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillRating_NonRankedSolo");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillRating_NonRankedTeam(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillRating_NonRankedTeam");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillRating_RankedSolo(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillRating_RankedSolo");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

        public bool SetSkillRating_RankedTeam(int userId, int value)
        {
            IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/SetSkillRating_RankedTeam");

            StringBuilder sb = new StringBuilder();
            JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
            writer.Write(new { userId, value });

            string response = communication.SendAndRecive(sb.ToString());

            bool retVal = Boolean.Parse(response);
            return retVal;
        }

		public List<InventoryCheckDTO> GetBindedItems(List<InventoryCheckDTO> dtos)
		{
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

			communication.SetUrl(ServiceSettings.URL + "HeadlessService/Headless/GetBindedItems");

			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
			// The whole list is sent under the single key "dtos", so an empty list still produces
			// a request, {"dtos": []}.
			writer.Write(new { dtos });

			string response = communication.SendAndRecive(sb.ToString());

			// An empty reply gives null, not an empty list, so callers must handle both null and a
			// list with no entries.
			if (string.IsNullOrEmpty(response))
			{
				return null;
			}

			JsonReader reader = new JsonReader(response);
			List<InventoryCheckDTO> outObject = new List<InventoryCheckDTO>((InventoryCheckDTO[])reader.Deserialize(typeof(List<InventoryCheckDTO>)));

			return outObject;
		}

		public bool CheckVersion()
		{
			// This call goes to a fixed HTTPS address on its own port instead of a path under
			// ServiceSettings.URL, so changing ServiceSettings does not redirect it.
			string httpsUrl = "https://server.example:8082/system/CheckVersion";

			var communication = CommunicationManager.GetClientCommunicationInstance();

			communication.SetUrl(httpsUrl);

			string versiomClientNumber = String.Empty;
			// The assembly-qualified name includes the type, assembly name, version, culture and
			// public key token. Any change to the assembly's identity therefore changes the value
			// sent for the check.
			string classType = typeof(HeadlessService).AssemblyQualifiedName;

			// The static Serialize uses default writer settings rather than jsonWriterSettings.
			// The keys are taken verbatim from the local variable names, spelling included, so
			// renaming either local changes the request.
			var request = JsonWriter.Serialize(new { versiomClientNumber, classType });
			var response = communication.SendAndRecive(request);

			// As with the setters, any reply that is not true or false text throws rather than
			// returning false.
			bool retVal = Boolean.Parse(response);
			return retVal;
		}

	}
}
