/*
 * Models a server account: identity, contact and birth data, external platform IDs, push tokens,
 * achievements, devices and status. The constructor creates all four lists up front, so they start
 * out non-null and empty. CheckVersion sends a version string and this type's assembly-qualified
 * name to the server as a JSON pair, then reads the reply as a boolean.
 */
using System;
using System.Collections.Generic;

namespace Galmetec.ServerEngine.Client.Model
{
	public class User
	{
		public enum Status { active, banned, inactive };
		public readonly string Version = "1.0.0";
		
		/// <summary>
		/// These lists start empty so callers can add to them without creating them first.
		/// </summary>
		public User ()
		{
			IOSPushId = new List<string>();
			AndroidPushId = new List<string>();
			UserAchievements = new List<UserAchievement>();
			DevicesList = new List<string>();
		}
		
		public bool Gender{get;set;}		
		
		public int UserId{get;set;}
		
		public string Username{get;set;}
		
		public string Login{get;set;}
		
		public string JabberPassword{get;set;}
		
		public string Mail{get;set;}
		
		public DateTime Birth{get;set;}
		
		public string FacebookId{get;set;}
		
		public string GameCenterId{get;set;}
		
		public string GooglePlayId{get;set;}
		
		public string NaszaKlasaId{get;set;}
		
		public string GOGId{get;set;}
		
		public List<string> IOSPushId{get;set;}
		
		public List<string> AndroidPushId{get;set;}
		
		public DateTime CreatedAt{get;set;}
		
		public DateTime LastLoginAt{get;set;}
		
		public List<UserAchievement> UserAchievements{get;set;}
		
		public List<string> DevicesList{get;set;}
		
		public Status UserStatus{set; get; }
	
		public bool CheckVersion()
		{
            string url = "https://server-dev.example:8082/system/CheckVersion";
		    var client = Communication.CommunicationManager.GetClientCommunicationInstance();
			client.SetUrl( url );
			var version = "1.0.0";
			var className = typeof(User).AssemblyQualifiedName;
			
			// The pair puts the version first and the type name second.
			var jsonRequest = JsonFx.JsonWriter.Serialize(new Galmetec.ServerEngine.Client.Pair<string, string>(version, className));
			var returnTuple = client.SendAndRecive( jsonRequest, null );
			// Boolean.Parse accepts only "True" or "False" (any case, surrounding whitespace
			// ignored). Any other reply throws FormatException, and null throws
			// ArgumentNullException.
			var returnValue = Boolean.Parse(returnTuple);
			return returnValue;
		}
	}
}
