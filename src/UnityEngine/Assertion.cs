using UnityEngine;
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Assertions API whose calls are compiled only when the DEBUG_LEVEL_LOG, UNITY_EDITOR
	/// or DEVELOPMENT_BUILD preprocessor symbol is defined.
	/// </summary>
	public static class Assertion
	{
		/// <summary>
		/// Asserts the specified condition with an empty message and pauses editor if it evaluates to false.
		/// </summary>
		/// <param name="condition">Condition that will be tested to evaluate to false or true.</param>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Assert(bool condition)
		{
			// The single-argument form pauses the editor on failure.
			Assert(condition, string.Empty, true);
		}

		/// <summary>
		/// Asserts the specified condition with a given message and doesn't pause the editor if it evaluates to false.
		/// </summary>
		/// <param name="condition">Condition that will be tested to evaluate to false or true.</param>
		/// <param name="assertString">The message to display when assertion fails.</param>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Assert(bool condition, string assertString)
		{
			// The two-argument form only logs and never pauses.
			Assert(condition, assertString, false);
		}

		/// <summary>
		/// Asserts the specified condition with a custom message and has user-defined behaviour for pausing the game.
		/// </summary>
		/// <param name="condition">Condition that will be tested to evaluate to false or true.</param>
		/// <param name="assertString">The message to display when assertion fails.</param>
		/// <param name="pauseOnFail">if set to <c>true</c> editor is paused when the assertion fails.</param>
		[Conditional("DEBUG_LEVEL_LOG")]
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Assert(bool condition, string assertString, bool pauseOnFail)
		{
			// Because of the Conditional attributes, calls and their argument expressions are
			// removed from builds without these symbols, so arguments must not have side effects.
			if (condition) return;

			Debug.LogError(string.Format("Assertion failed!\n{0}", assertString));

			// Debug.Break pauses the editor; in a development player it has no pausing effect.
			if(pauseOnFail)
				Debug.Break();
		}
	}
}
