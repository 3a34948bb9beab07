using UnityEngine;

/// <summary>
/// The project's logging. Being global, it takes every unqualified Debug call in place of
/// UnityEngine.Debug, and forwards to it; the f-forms format with string.Format. A context object
/// only marks the sender in the editor, so it is not printed.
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

	public static void Logf(Object context, string format, params object[] args)
	{
		UnityEngine.Debug.Log(string.Format(format, args));
	}

	public static void LogWarning(string message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void LogWarningf(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(string.Format(format, args));
	}

	public static void LogWarningf(Object context, string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(string.Format(format, args));
	}

	public static void LogError(string message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogError(Object context, string message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogErrorf(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(string.Format(format, args));
	}

	public static void LogErrorf(Object context, string format, params object[] args)
	{
		UnityEngine.Debug.LogError(string.Format(format, args));
	}
}
