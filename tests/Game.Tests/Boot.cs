using System;
using System.IO;
using System.Reflection;
using GameServer;
using Play;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's own scenes booted against a server stand-in started for the test, in a fresh data folder.
/// The game's statics that a boot sets (and no scene load resets) are put back first, as a new process has them.
/// </summary>
public sealed class Booted : IDisposable
{
	public readonly Server server = new Server();
	public readonly string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

	public Booted(string sessionError = null, bool toStartScreen = true)
	{
		EngineHost.Reset();
		typeof(MetaGame).GetField("_ready", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		StartScreen.alreadyIniatialized = false;
		MetaGame.round = null;
		SquadSelection.boutDef = null;
		InfoCard.wrestlerCard = null;
		MetaGame.gachaWrestlers = MetaGame.infoCardWrestlers = null;
		PackDialog.timesShown = 0;
		Map.currentMatch = Map.lastRecordedLastUnlockedMatch = null;
		typeof(Map).GetField("lastSelectedBout", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, BoutType.Boss);
		foreach (var name in new[] { "returnTabId", "returnScreenId" })
			typeof(ScreenManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(SimulationMenu).GetField("allScenarios", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		DebugSettings.instance = null;
		server.sessionError = sessionError;
		server.Start();
		Game.Boot(server.url, dir);
		if (toStartScreen)
			Assert.True(Game.RunUntil(() => GameObject.Find("play") != null && MetaGame.ready, 20), "the start screen shows its play button");
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
	}
}
