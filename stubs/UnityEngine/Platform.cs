// Stand-in of the engine's API (no engine runs here): the Android bridge, which fails off Android as
// the engine's does, and Social with the UnityEngine.SocialPlatforms interfaces; with no platform set
// in Social.Active nobody is signed in, and every sign-in and score report answers false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		protected AndroidJavaObject() { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) => default(ReturnType);
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => default(ReturnType);
		public FieldType GetStatic<FieldType>(string fieldName) => default(FieldType);
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) {
			throw new UnityException("AndroidJavaClass " + className + ": Java classes are only available on Android.");
		}
	}

	public static class Social {
		public static ISocialPlatform Active { get; set; } = new Local();
		public static ILocalUser localUser => Active.localUser;
		public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
		public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
		public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
	}
}

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string id { get; }
	}

	public interface ILocalUser : IUserProfile {
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	// The platform in use when no service is set: there is nobody to sign in to.
	public class Local : ISocialPlatform {
		readonly Impl.LocalUser user = new Impl.LocalUser();
		public ILocalUser localUser => user;
		public void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
		public void ShowAchievementsUI() => Debug.Log("ShowAchievementsUI: no social platform is signed in.");
		public void ShowLeaderboardUI() => Debug.Log("ShowLeaderboardUI: no social platform is signed in.");
	}
}

namespace UnityEngine.SocialPlatforms.Impl {
	public class LocalUser : ILocalUser {
		public string id => "0";
		public bool authenticated => false;
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
	}
}
