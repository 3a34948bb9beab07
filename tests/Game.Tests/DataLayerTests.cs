/*
 * Each test runs against a WebSocket peer on a free loopback port, with a temporary folder holding
 * tier.csv as both the persistent data path and the resources folder. The peer records every
 * message in the static `received` list and builds each reply's payload with the current test's
 * `answer` delegate. `Meta` puts a MetaGame in place through reflection, and `OpenDataset` waits
 * until a dataset has had its open answer. The constructor resets the engine before each test and
 * Dispose resets it again, since these statics are shared by tests that run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using Brameren;
using Play;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// The tables, the tuner, the messenger and the datasets, against a peer that gives canned answers.
public class DataLayerTests : IDisposable
{
	/// <summary>
	/// The quoted name keeps its comma. The row whose tier is "x" has no integer tier, so LoadDefs
	/// returns only rows 1 and 3.
	/// </summary>
	const string tiers = "tier,name\n1,\"Rookie, Jr\"\nx,Broken\n3,Star\n";

	readonly string dir = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
	readonly WebSocketServer peer;
	/// <summary>
	/// These are static because WebSocketSharp creates the Peer behaviours itself, so they cannot
	/// reach the test instance. The list is locked because OnMessage runs on the server's thread.
	/// </summary>
	static readonly List<JsonElement> received = new List<JsonElement>();
	// message id and payload -> the reply's payload
	static Func<string, JsonElement, string> answer;

	public DataLayerTests()
	{
		EngineHost.Reset();
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "tier.csv"), tiers);
		Application.persistentDataPath = dir;
		EngineHost.resourcesFolder = dir;
		received.Clear();
		// Port 0 lets the OS choose a free port. The listener is stopped straight away so that the
		// WebSocket server can bind that port.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		peer = new WebSocketServer(IPAddress.Loopback, port, false);
		peer.AddWebSocketService<Peer>("/");
		peer.Start();
		ServerMessenger.serverAddress = "ws://127.0.0.1:" + port + "/";
		ServerMessenger.serverForPublicIp = "http://127.0.0.1:" + port + "/";
	}

	public void Dispose()
	{
		EngineHost.Reset();
		// Clears MetaGame's static instance and ready flag so that the next test starts without
		// this test's MetaGame.
		SetField(null, "_instance", null);
		SetField(null, "_ready", false);
		MetaGame.player = null;
		peer.Stop();
		Directory.Delete(dir, true);
	}

	class Peer : WebSocketBehavior
	{
		protected override void OnMessage(MessageEventArgs e)
		{
			var msg = JsonDocument.Parse(e.Data).RootElement;
			lock (received) received.Add(msg);
			var id = msg.GetProperty("id").GetString();
			// The session message gets an empty object and any other id gets the test's answer.
			// Each reply carries the request's index and a fixed timestamp.
			var payload = id == "gu3session" ? "{}" : answer(id, msg.GetProperty("payload"));
			Send("{\"index\":" + msg.GetProperty("index").GetInt64() + ",\"ts\":1500000000000,\"payload\":" + payload + "}");
		}
	}

	static void SetField(object target, string name, object value)
	{
		// A single lookup covers both static and instance fields; pass a null target for a static
		// field.
		typeof(MetaGame).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).SetValue(target, value);
	}

	// MetaGame as the boot leaves it, without booting: its tuning data and the instance that meta returns.
	static MetaGame Meta(Dataset tuning)
	{
		var meta = EngineHost.CreatePrefab("MetaGame").AddComponent<MetaGame>();
		meta.tuningData = tuning;
		SetField(null, "_instance", meta);
		return meta;
	}

	static Dataset OpenDataset(string model, Func<string, JsonElement, string> answers)
	{
		answer = answers;
		var go = new GameObject("net");
		var messenger = go.AddComponent<ServerMessenger>();
		var ds = go.AddComponent<Dataset>();
		ds.model = model;
		ds.messenger = messenger;
		Assert.True(Game.RunUntil(() => ds.ready, 10));
		return ds;
	}

	[Fact]
	public void LoadDefsGivesEachRowItsValuesAndSkipsARowThatFails()
	{
		var offline = EngineHost.CreatePrefab("tuning");
		var tuning = offline.AddComponent<Dataset>();
		tuning.messenger = offline.AddComponent<ServerMessenger>();
		Meta(tuning);

		List<TierDef> list;
		MetaGame.LoadDefs("tier", out list);

		Assert.Equal(2, list.Count);
		Assert.Equal(1, list[0].tier);
		Assert.Equal("Rookie, Jr", list[0].name);
		Assert.Equal(3, list[1].tier);
		Assert.Equal("Star", list[1].name);
	}

	[Fact]
	public void ATuningLayerChangesTheCellItNames()
	{
		// tun_3 names file 1 (tier, keyed by its tier column) and layer 2. Its index "3" picks the
		// row whose tier is 3 and replaces that row's name, so row 1 stays as written.
		var tuning = OpenDataset("tuning", (id, payload) => "{\"sections\":{" +
			"\"file_1\":{\"name\":\"tier\",\"index\":\"tier\",\"enabled\":1}," +
			"\"layer_2\":{\"enabled\":1,\"order\":1}," +
			"\"tun_3\":{\"fid\":1,\"lid\":2,\"index\":\"3\",\"data\":{\"name\":\"Superstar\"}}}}");
		Meta(tuning);

		List<TierDef> list;
		MetaGame.LoadDefs("tier", out list);

		Assert.Equal("Rookie, Jr", list[0].name);
		Assert.Equal("Superstar", list[1].name);
	}

	[Fact]
	public void TheMessengerSendsAJsonEnvelopeAndHandsTheReplyPayloadToItsCallback()
	{
		answer = (id, payload) => "{\"echo\":" + payload.GetProperty("n").GetInt64() + "}";
		var messenger = new GameObject("net").AddComponent<ServerMessenger>();
		Assert.True(Game.RunUntil(() => messenger.connected, 10));

		List<ParseNode> reply = null;
		messenger.Send("test", new Json().BeginObject().Name("n").Value(5L).Name("s").Value("a \"b\"\n").EndObject(), (error, payload) => reply = payload);
		Assert.True(Game.RunUntil(() => reply != null, 10));

		var sent = received.Find(m => m.GetProperty("id").GetString() == "test");
		Assert.True(sent.GetProperty("index").GetInt64() > 0);
		Assert.Equal("a \"b\"\n", sent.GetProperty("payload").GetProperty("s").GetString());
		// The reply payload arrives as a flat list of nodes: the key "echo", then its value 5.
		Assert.Equal("echo", reply[0].value);
		Assert.Equal(5L, reply[1].value);
	}

	[Fact]
	public void ACommandsChangesReachThePlayerProfileBeforeItsCallback()
	{
		// The open reply gives the profile 10 gold, and every later reply reports gold changing
		// from 10 to 60.
		var user = OpenDataset("user", (id, payload) => id == "gu3dsopen"
			? "{\"uid\":\"u1\",\"token\":\"t1\",\"assist\":\"a1\",\"sections\":{\"profile\":{\"gold\":10,\"w\":[]}}}"
			: "{\"result\":{\"ok\":1},\"changes\":[{\"s\":\"profile\",\"k\":\"gold\",\"o\":10,\"n\":60}]}");
		var meta = Meta(null);
		// The profile loads only once MetaGame is ready and has a match list; an empty list is
		// enough.
		SetField(meta, "matches", new List<MatchDef>());
		SetField(null, "_ready", true);
		var profile = new GameObject("player").AddComponent<PlayerProfile>();
		profile.userData = user;
		Assert.True(Game.RunUntil(() => profile.gold == 10, 10));
		Assert.Equal("u1", Dataset.userUniqueId);

		int goldInCallback = 0;
		user.Execute("round end", json => json.Name("win").Value(1), (err, res, changes) => goldInCallback = profile.gold);
		Assert.True(Game.RunUntil(() => goldInCallback != 0, 10));

		// The callback already sees 60, which shows the changes were applied before it ran.
		Assert.Equal(60, goldInCallback);
		var exec = received.Find(m => m.GetProperty("id").GetString() == "gu3dsexec").GetProperty("payload");
		Assert.Equal("round end", exec.GetProperty("cmd").GetString());
		Assert.Equal(1, exec.GetProperty("args").GetProperty("win").GetInt32());
	}
}
