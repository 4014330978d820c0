/*
 * Mirrors UnityEngine.Debug with the same call shapes, but every method except isDebugBuild is
 * marked Conditional, so calls to it are left out unless the calling code defines one of the
 * listed symbols. The symbol sets form levels: drawing and Log need UNITY_EDITOR,
 * DEVELOPMENT_BUILD or DEBUG_LEVEL_LOG; LogWarning also runs under DEBUG_LEVEL_WARN; LogError,
 * Break and DebugBreak also run under DEBUG_LEVEL_ERROR.
 */
using UnityEngine;
using System.Diagnostics;

namespace UnityMock {
	public static class Debug {
		/// <summary>
		/// Because the condition is checked where the call is written, the arguments are not
		/// evaluated either when the call is dropped, so string building inside a call costs
		/// nothing then.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {
			UnityEngine.Debug.DrawLine (start, end, color, duration);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawLine(Vector3 start, Vector3 end, Color color) {
			UnityEngine.Debug.DrawLine (start, end, color);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawLine(Vector3 start, Vector3 end) {
			UnityEngine.Debug.DrawLine (start, end);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) {
			UnityEngine.Debug.DrawRay (start, dir, color);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawRay(Vector3 start, Vector3 dir) {
			UnityEngine.Debug.DrawRay (start, dir);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) {
			UnityEngine.Debug.DrawRay (start, dir, color);
		}

		/// <summary>
		/// Pausing stays available at the warn and error levels, the same as LogError.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN") , Conditional("DEBUG_LEVEL_ERROR")]
		public static void Break() {
			UnityEngine.Debug.Break ();
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN") , Conditional("DEBUG_LEVEL_ERROR")]
		public static void DebugBreak() {
			UnityEngine.Debug.DebugBreak ();
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void Log(object message) {
			UnityEngine.Debug.Log (message);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG")]
		public static void Log(object message, Object context) {
			UnityEngine.Debug.Log (message, context);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN") , Conditional("DEBUG_LEVEL_ERROR")]
		public static void LogError(object message) {
			UnityEngine.Debug.LogError (message);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN") , Conditional("DEBUG_LEVEL_ERROR")]
		public static void LogError(object message, Object context) {
			UnityEngine.Debug.LogError (message, context);
		}

		/// <summary>
		/// Kept at the warn level but dropped when only DEBUG_LEVEL_ERROR is defined.
		/// </summary>
		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN")]
		public static void LogWarning(object message) {
			UnityEngine.Debug.LogWarning (message);
		}

		[Conditional("UNITY_EDITOR"), Conditional("DEVELOPMENT_BUILD"), Conditional("DEBUG_LEVEL_LOG"), Conditional("DEBUG_LEVEL_WARN")]
		public static void LogWarning(object message, Object context) {
			UnityEngine.Debug.LogWarning (message, context);
		}

		/// <summary>
		/// Not conditional: it returns false whatever symbols are defined.
		/// </summary>
		public static bool isDebugBuild {
			get { return false; }
		}
	}
}
