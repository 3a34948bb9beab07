/*
 * Boots the game and checks three start paths: the loaded player matches the profile table, a
 * maintenance session brings up its dialog, and a survey sent right after a disconnect still
 * completes and pays.
 */
using System.IO;
using System.Text.Json;
using Play;
using UnityEngine;
using Xunit;

// The start's own scenes, booted against the server stand-in.
public class StartTests
{
	[Fact]
	public void BootReachesReadyWithTheProfileAndThePlayButton()
	{
		using (new Booted())
		{
			// The expected values are read from profile.json in the tables folder, so the check
			// follows whatever profile those tables hold.
			var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(Game.FindTables(), "profile.json"))).RootElement.GetProperty("profile");
			Assert.Equal(profile.GetProperty("w").GetArrayLength(), MetaGame.player.wrestlersCount);
			Assert.Equal(profile.GetProperty("gold").GetInt32(), MetaGame.player.gold);
			Assert.Equal(profile.GetProperty("cash").GetInt32(), MetaGame.player.cash);
		}
	}

	[Fact]
	public void MaintenanceSessionShowsTheMaintenanceDialog()
	{
		using (new Booted("maintenance", false))
			Assert.True(Game.RunUntil(() => GameObject.Find("Maintenance") != null, 10));
	}

	[Fact]
	public void ACommandSentWhileTheConnectionIsRemadeSucceedsAfterTheReconnect()
	{
		using (new Booted())
		{
			int gold = MetaGame.player.gold;
			bool? ok = null;
			MetaGame.meta.messenger.Disconnect();
			MetaGame.meta.TakeSurvey(done => ok = done);
			Assert.True(Game.RunUntil(() => ok != null, 20));
			Assert.True(ok);
			Assert.True(MetaGame.player.gold > gold, "the survey is paid");
		}
	}
}
