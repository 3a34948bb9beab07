using System;
using System.IO;
using System.Text.Json;
using GameServer;
using Play;
using UnityEngine;
using Xunit;

// The start's own scenes, booted against the server stand-in.
public class StartTests : IDisposable
{
	readonly Server server = new Server();
	readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

	public StartTests()
	{
		EngineHost.Reset();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
		if (Directory.Exists(dir))
			Directory.Delete(dir, true);
	}

	[Fact]
	public void BootReachesReadyWithTheProfileAndThePlayButton()
	{
		server.Start();
		Game.Boot(server.url, dir);

		Assert.True(Game.RunUntil(() => GameObject.Find("play") != null, 20));
		Assert.True(MetaGame.ready);
		var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(Game.FindTables(), "profile.json"))).RootElement.GetProperty("profile");
		Assert.Equal(profile.GetProperty("w").GetArrayLength(), MetaGame.player.wrestlersCount);
		Assert.Equal(profile.GetProperty("gold").GetInt32(), MetaGame.player.gold);
		Assert.Equal(profile.GetProperty("cash").GetInt32(), MetaGame.player.cash);
	}

	[Fact]
	public void MaintenanceSessionShowsTheMaintenanceDialog()
	{
		server.sessionError = "maintenance";
		server.Start();
		Game.Boot(server.url, dir);

		Assert.True(Game.RunUntil(() => GameObject.Find("Maintenance") != null, 10));
	}
}
