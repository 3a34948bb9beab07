namespace Brameren
{
	/// <summary>
	/// Logging for the Brameren classes, which find this one before the global Debug; forwards to
	/// UnityEngine.Debug.
	/// </summary>
	public static class Debug
	{
		public static void Log(string message)
		{
			UnityEngine.Debug.Log(message);
		}

		public static void Logf(string format, params object[] args)
		{
			UnityEngine.Debug.Log(string.Format(format, args));
		}

		public static void LogWarning(string message)
		{
			UnityEngine.Debug.LogWarning(message);
		}

		public static void LogError(string message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}
