/*
 * Client-side calls for match actions on a remote server. Each method sets an action path under
 * ServiceSettings.URL on a communication object, writes its argument as JSON with the settings
 * built in the constructor, sends it synchronously and reads the reply text. The two Match methods
 * turn an empty reply into null; AddStats parses the reply as a boolean.
 */
#define UNITY_FIX_CA_MATRIX
namespace Galmetec.ServerEngine.Client.Service
{
	using System;
	using System.Text;
	using Galmetec.ServerEngine.Client.Communication;
	using Galmetec.ServerEngine.Client.JsonFx;
	using Galmetec.ServerEngine.Client.Model;

	public class HeadlessMatchService
	{
		
	#region Properties

		public readonly string Version = string.Empty;
		private JsonWriterSettings jsonWriterSettings;

	#endregion



	#region Constructor

		public HeadlessMatchService()
		{
			// DateTime values are written as UTC milliseconds since the Unix epoch in \/Date(n)\/
			// form. For example, a UTC time 1.5 s after the epoch gives TotalMilliseconds 1500 and
			// writes \/Date(1500)\/. Earlier times give negative numbers.
			jsonWriterSettings = new JsonWriterSettings();
			jsonWriterSettings.DateTimeSerializer = (x,value) => {
			    var ts=value.ToUniversalTime()-new System.DateTime(1970,1,1);
			    var time=(long) ts.TotalMilliseconds;
			    x.Write(@"\/Date("+time+@")\/");
            };
		}

	#endregion

		#region MatchServices

		public Match StartMatch(Match match)
		{
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "headlessMatch/Match/StartMatch");

			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
			// The anonymous type produces {"match": ...}, and the key comes from the parameter
			// name, so renaming the parameter changes the body the server receives.
			writer.Write(new { match });

			string response = communication.SendAndRecive(sb.ToString());

			if (string.IsNullOrEmpty(response))
			{
				return null;
			}

			JsonReader reader = new JsonReader(response);
            Match outObject = (Match)reader.Deserialize(typeof(Match));
			
			return outObject;
		}

		public Match UpdateMatch(Match match)
		{
			IClientCommunication communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "headlessMatch/Match/UpdateMatch");

			StringBuilder sb = new StringBuilder();
			JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
			writer.Write(new { match });

			string response = communication.SendAndRecive(sb.ToString());

			if (string.IsNullOrEmpty(response))
			{
				return null;
			}

			JsonReader reader = new JsonReader(response);
			Match outObject = (Match)reader.Deserialize(typeof(Match));

			return outObject;
		}

		public bool AddStats(UserLevelStats newUserLevelStats)
		{
            var communication = CommunicationManager.GetClientCommunicationInstance();

            communication.SetUrl(ServiceSettings.URL + "headlessMatch/Match/AddStats");
            StringBuilder sb = new StringBuilder();
		    JsonWriter writer = new JsonWriter(sb, jsonWriterSettings);
		    writer.Write(new { newUserLevelStats });

			string response = communication.SendAndRecive(sb.ToString());

			// Boolean.Parse accepts only true/false text (any case), so an empty or other reply
			// throws here instead of returning a value.
			bool retVal = Boolean.Parse(response);
			return retVal;
		}

		#endregion

	}
}
