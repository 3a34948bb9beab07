// Part of the stand-in of the Unity engine: Application (scene loads by name through the host's builders, paths, the platform).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsEditor = 7, Android = 11 }
	public enum SystemLanguage { English = 10 }

	public static class Application
	{
		static string dataPath;

		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Fixed to Android in this stub, unlike Unity, which reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Settable by the host; defaults to &lt;cwd&gt;/.game.</summary>
		public static string persistentDataPath
		{
			get { return dataPath ?? Path.Combine(Directory.GetCurrentDirectory(), ".game"); }
			set { dataPath = value; }
		}

		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }

		/// <summary>The last scene loaded non-additively.</summary>
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name) { Engine.RequestLoad(name, false, false); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return Engine.RequestLoad(levelName, true, true); }

		/// <summary>
		/// These three only log in this stub, unlike Unity, where OpenURL opens the link,
		/// CaptureScreenshot writes an image and Quit ends the player.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename) { Debug.Log("Application.CaptureScreenshot: " + filename); }
		public static void Quit() { Debug.Log("Application.Quit"); }
	}
}
