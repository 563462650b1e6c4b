// Stand-in for the Jet framework's Debug: log lines and assertions, passed on to UnityEngine.Debug (the console).
namespace Jet
{
	public static class Debug
	{
		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
		}

		/// <summary>
		/// A failed assertion is logged as an error; execution goes on, as in a release build.
		/// </summary>
		public static void Assert(bool condition, string message = "")
		{
			if (!condition)
			{
				UnityEngine.Debug.LogError("Assertion failed: " + message);
			}
		}
	}
}
