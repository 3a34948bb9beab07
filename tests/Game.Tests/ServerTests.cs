using System;
using System.Collections.Generic;
using Brameren;
using GameServer;
using Play;
using UnityEngine;
using Xunit;

// The game's own client (ServerMessenger and Dataset) against the server stand-in.
public class ServerTests : IDisposable
{
	readonly Server server = new Server();
	readonly ServerMessenger messenger;

	public ServerTests()
	{
		EngineHost.Reset();
		server.Start();
		ServerMessenger.serverAddress = server.url;
		ServerMessenger.serverForPublicIp = "http://127.0.0.1:" + server.port + "/";
		messenger = new GameObject("messenger").AddComponent<ServerMessenger>();
	}

	public void Dispose()
	{
		EngineHost.Reset();
		server.Stop();
	}

	Dataset Open(string model)
	{
		var ds = new GameObject(model).AddComponent<Dataset>();
		ds.model = model;
		ds.messenger = messenger;
		Assert.True(Game.RunUntil(() => ds.ready, 10));
		return ds;
	}

	static int Profile(Dataset user, string field)
	{
		int v;
		user.GetSection("profile").Get(field, out v);
		return v;
	}

	[Fact]
	public void SessionOpensAndTheThreeDatasetsArriveWithTheirSections()
	{
		var tuning = Open("tuning");
		var user = Open("user");
		var houseAds = Open("houseads");

		Assert.True(messenger.abTests.ContainsKey("startflow"));
		Assert.NotNull(tuning.GetSection("config"));
		Assert.NotNull(houseAds.GetSection("config"));
		Assert.Equal("had", houseAds.GetSection("had_1").type);
		Assert.NotNull(user.GetSection("profile"));
		Assert.NotNull(user.GetSection("houseAds"));
		Assert.Equal("w", user.GetSection("w_1").type);
		Assert.Equal(user.uniqueId, Dataset.userUniqueId);
		Assert.False(string.IsNullOrEmpty(Dataset.userUniqueId));
	}

	[Fact]
	public void CommandChangesReachTheDatasetBeforeItsCallback()
	{
		var user = Open("user");
		int cash = Profile(user, "cash"), gold = Profile(user, "gold"), cashInCallback = -1;
		var heard = new List<SectionChange>();
		user.Subscribe((change, ds) => heard.Add(change));
		heard.Clear();
		List<SectionChange> heardInCallback = null;
		string error = "no reply";

		user.Execute("buy cash", json => json.Name("sku").Value("se.brameren.tmh.cash.small"), (err, res, changes) => {
			error = err;
			cashInCallback = Profile(user, "cash");
			heardInCallback = new List<SectionChange>(heard);
		});

		Assert.True(Game.RunUntil(() => heardInCallback != null, 10));
		Assert.Null(error);
		Assert.Equal(cash + 200, cashInCallback);
		Assert.Equal(gold - 5, Profile(user, "gold"));
		Assert.Equal(new[] { SectionChange.Modified, SectionChange.Finish }, heardInCallback);
	}

	[Fact]
	public void UnaffordableCommandReportsItsErrorAndChangesNothing()
	{
		var user = Open("user");
		int gold = Profile(user, "gold"), maxWrestlers = Profile(user, "maxw"), changed = -1;
		string error = null;

		user.Execute("expand gym", json => json.Name("sku").Value("se.brameren.tmh.expandgym.small"), (err, res, changes) => {
			error = err;
			changed = changes.Count;
		});

		Assert.True(Game.RunUntil(() => changed >= 0, 10));
		Assert.Equal("not enough gold", error);
		Assert.Equal(0, changed);
		Assert.Equal(gold, Profile(user, "gold"));
		Assert.Equal(maxWrestlers, Profile(user, "maxw"));
	}
}
