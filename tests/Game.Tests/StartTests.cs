using System;
using System.IO;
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
	}

	[Fact]
	public void BootReachesReadyWithTheProfileAndThePlayButton()
	{
		server.Start();
		Game.Boot(server.url, dir);

		Assert.True(Game.RunUntil(() => GameObject.Find("play") != null, 20));
		Assert.True(MetaGame.ready);
		Assert.NotEqual(0, MetaGame.player.wrestlersCount);
		Assert.NotEqual(0, MetaGame.player.gold);
		Assert.NotEqual(0, MetaGame.player.cash);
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
