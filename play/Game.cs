using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brameren;
using UnityEngine;

namespace Play
{
	/// <summary>
	/// The host's part of Unity without the console: points the game at a server and a data folder,
	/// registers the scenes, loads the first one and runs frames paced to the wall clock (the server
	/// answers in real time).
	/// </summary>
	public static class Game
	{
		public const float dt = 1f / 60f;

		public static void Boot(string serverUrl, string dataDir, string tablesDir = null)
		{
			ServerMessenger.serverAddress = serverUrl;
			ServerMessenger.serverForPublicIp = "http" + serverUrl.Substring(2);
			Application.persistentDataPath = dataDir;
			EngineHost.resourcesFolder = tablesDir ?? FindTables();
			Scenes.Register();
			Application.LoadLevel(Scenes.first);
		}

		public static void Run(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		/// <summary>Runs frames until done() or until that much game time has passed; returns done().</summary>
		public static bool RunUntil(Func<bool> done, float seconds)
		{
			return Frames((int)Math.Round(seconds / dt), done);
		}

		public static bool Frames(int frames, Func<bool> done = null)
		{
			var clock = Stopwatch.StartNew();
			for (int i = 1; i <= frames && (done == null || !done()); i++)
			{
				EngineHost.Frame(dt);
				var ahead = TimeSpan.FromSeconds(i * dt) - clock.Elapsed;
				if (ahead > TimeSpan.Zero)
					Thread.Sleep(ahead);
			}
			return done != null && done();
		}

		/// <summary>data/ in the working directory or above it, else the copy beside the program.</summary>
		public static string FindTables()
		{
			for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
			{
				string data = Path.Combine(dir.FullName, "data");
				if (File.Exists(Path.Combine(data, "profile.json")))
					return data;
			}
			return Path.Combine(AppContext.BaseDirectory, "data");
		}
	}
}
