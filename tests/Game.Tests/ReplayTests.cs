using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Runtime.Serialization;
using Brameren;
using GameServer;
using Play;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Replays and PvP: a move recorded and read back, the record format, and WTChannel's base64 chunks.
public class ReplayTests
{
	static bool Fast(Func<bool> done, float seconds = 60)
	{
		for (int i = 0; i < seconds / Game.dt && !done(); i++)
			EngineHost.Frame(Game.dt);
		return done();
	}

	static ReplayController.FSMState State(ReplayController c)
	{
		var fsm = typeof(ReplayController).GetField("_stateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
		return (ReplayController.FSMState)fsm.GetType().GetProperty("State").GetValue(fsm);
	}

	static byte[] Bytes(SerializedData d)
	{
		var m = new MemoryStream();
		d.WriteToStream(m);
		return m.ToArray();
	}

	/// <summary>
	/// With recordAllMoves on, the first fling of the first bout is recorded; a heal during the move
	/// (no attack, no damage message) is recorded too; the move written out and read back gives the same records,
	/// and Ctrl+Space plays it back to the same end (Sly's health).
	/// </summary>
	[Fact]
	public void RecordedMoveReadsBackAndReplays()
	{
		using (var game = new Booted())
		{
			var ctx = RecordFirstMove(true);
			Match m = Match.instance;
			Wrestler sly = m.GetTeam(2).GetWrestler(0, false);
			int hp = sly.health.hitPoints;

			var stream = new MemoryStream();
			ctx.recordedTurn.WriteToStream(stream);
			stream.Position = 0;
			var back = new RecordedTurn();
			back.AppendFromStream(stream);
			Assert.True(back.IsComplete);
			Assert.Equal(ctx.recordedTurn.events.Count, back.events.Count);
			for (int i = 0; i < back.events.Count; i++)
				Assert.Equal(Bytes(ctx.recordedTurn.events[i]), Bytes(back.events[i]));
			var types = back.events.Select(e => e.DataType).ToList();
			foreach (var t in new[] { SerializedDataType.StreamDescription, SerializedDataType.StaticState, SerializedDataType.WrestlerState,
				SerializedDataType.Fling, SerializedDataType.Health, SerializedDataType.Bump, SerializedDataType.EndMove })
				Assert.Contains(t, types);
			Assert.Contains(back.events.OfType<HealthEventData>(), h => h.attackId == "");

			PlayBackLastMove(m);
			Assert.Equal(hp, sly.health.hitPoints);
		}
	}

	/// <summary>Ctrl+Space plays the last recorded move back, until the playback is over and the next fling is awaited.</summary>
	static void PlayBackLastMove(Match m)
	{
		EngineHost.PressKey(KeyCode.LeftControl);
		EngineHost.PressKey(KeyCode.Space);
		Assert.True(Fast(() => m.replayController.IsReplaying, 2));
		Assert.True(Fast(() => !m.replayController.IsReplaying && m.canFling));
	}

	/// <summary>With recordAllMoves on, the first bout's first fling recorded (a heal during the move if heal); its recording.</summary>
	static RecordingContext RecordFirstMove(bool heal)
	{
		DebugSettings.instance.recordAllMoves = true;
		UnityEngine.Object.FindObjectOfType<StartScreen>().OnPlay();
		Assert.True(Game.RunUntil(() => Match.instance != null, 10));
		Match m = Match.instance;
		ReplayController c = m.replayController;
		Assert.True(Fast(() => m.canFling && !m.stingers.playerTurnStinger.gameObject.activeSelf));
		PointerInput.Drag(new Vector2(540, 1339), new Vector2(540, 581));
		Assert.True(Fast(() => State(c) == ReplayController.FSMState.Recording));
		if (heal)
			m.activeWrestler.health.ApplyHeal(1, null, false);
		Assert.True(Fast(() => State(c) == ReplayController.FSMState.Idle && m.canFling));
		return (RecordingContext)typeof(ReplayController).GetField("recordingContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
	}

	/// <summary>
	/// A playback whose data runs out stalls, and resumes once the rest comes in (as a channel's next chunk
	/// appends it): the resumed playback goes on with its move, so the mover is flung once.
	/// </summary>
	[Fact]
	public void APlaybackResumedAfterAStallFlingsItsMoverOnce()
	{
		using (new Booted())
		{
			var events = RecordFirstMove(false).recordedTurn.events;
			Match m = Match.instance;
			ReplayController c = m.replayController;
			int cut = events.FindIndex(e => e.frame > 3);
			var rest = events.GetRange(cut, events.Count - cut);
			events.RemoveRange(cut, rest.Count);
			int flings = 0;
			m.onFlingStart += (w, v, echo) => flings++;
			EngineHost.PressKey(KeyCode.LeftControl);
			EngineHost.PressKey(KeyCode.Space);
			Assert.True(Fast(() => State(c) == ReplayController.FSMState.Stalled, 5), "the playback runs out of data");
			var replay = (ReplayContext)typeof(ReplayController).GetField("replayContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
			rest.ForEach(replay.recordedTurn.AppendEvent);
			Assert.True(Fast(() => !c.IsReplaying && m.canFling));
			Assert.Equal(1, flings);
		}
	}

	/// <summary>
	/// A countdown fling played back restores its mover's charge when that playback completes, and not again
	/// when a later playback completes.
	/// </summary>
	[Fact]
	public void ACountdownPlaybackRestoresItsMoversChargeOnlyAtItsOwnEnd()
	{
		using (new Booted())
		{
			var fling = RecordFirstMove(false).recordedTurn.events.OfType<FlingEventData>().Single();
			Match m = Match.instance;
			Wrestler mover = null;
			m.onFlingStart += (w, v, echo) => mover = w;
			PlayBackLastMove(m);
			int plain = mover.charge;
			fling.usingCountdown = true;
			PlayBackLastMove(m);
			Assert.Equal(mover.chargeTime, mover.charge);

			fling.usingCountdown = false;
			PlayBackLastMove(m);
			Assert.Equal(plain, mover.charge);
		}
	}

	/// <summary>Sample values for a record's fields (cards left out: they need the game's tables).</summary>
	static object Sample(Type t)
	{
		if (t == typeof(int)) return 7;
		if (t == typeof(short)) return (short)3;
		if (t == typeof(float)) return 1.5f;
		if (t == typeof(bool)) return true;
		if (t == typeof(byte)) return (byte)2;
		if (t == typeof(string)) return "x";
		if (t == typeof(Vector2)) return new Vector2(1, -2);
		if (t.IsEnum) return Enum.GetValues(t).GetValue(1);
		if (t == typeof(WrestlerCard[])) return new WrestlerCard[0];
		if (t.IsArray)
		{
			var a = Array.CreateInstance(t.GetElementType(), 1);
			a.SetValue(Sample(t.GetElementType()), 0);
			return a;
		}
		object o = FormatterServices.GetUninitializedObject(t);
		foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			f.SetValue(o, Sample(f.FieldType));
		return o;
	}

	/// <summary>
	/// Every record type the code has is written (Int16 tag, frame, payload) and read back by its tag to the
	/// same bytes, the whole record and nothing more.
	/// </summary>
	[Fact]
	public void EveryRecordTypeIsWrittenAndReadBack()
	{
		var recordTypes = typeof(SerializedData).Assembly.GetExportedTypes().Where(t => t.IsSubclassOf(typeof(SerializedData)) && !t.IsAbstract).ToList();
		var tags = new HashSet<SerializedDataType>();
		foreach (var t in recordTypes)
		{
			var record = (SerializedData)Sample(t);
			byte[] written = Bytes(record);
			Assert.Equal((short)record.DataType, BitConverter.ToInt16(written, 0));
			var stream = new MemoryStream(written);
			var read = SerializedData.Read(new BinaryReader(stream));
			Assert.IsType(t, read);
			Assert.Equal(written.Length, stream.Position);
			Assert.Equal(written, Bytes(read));
			tags.Add(record.DataType);
		}
		// the tags with no record class are never written
		var unwritten = Enum.GetValues(typeof(SerializedDataType)).Cast<SerializedDataType>().Except(tags);
		Assert.Equal(new[] { SerializedDataType.EntityState, SerializedDataType.Spawn, SerializedDataType.Destroy }, unwritten);
	}

	/// <summary>
	/// WTChannel in binary mode: what was written to outgoingStream goes out base64 (only the bytes written),
	/// the stream is emptied for the next chunk, and the server's copy comes back decoded into incomingStream
	/// as session data (the handshake of a new session).
	/// </summary>
	[Fact]
	public void ChannelSendsWrittenBytesAsBase64Chunks()
	{
		using (var game = new Booted())
		{
			var channel = WTChannel.CreateChannel(MetaGame.meta.messenger, "999999", true);
			bool ready = false;
			byte[] received = null;
			channel.onReady += () => ready = true;
			channel.onSessionData += (ours, data) => { received = channel.incomingStream.ToArray(); Assert.True(ours); };
			channel.OpenChannel();
			Assert.True(Game.RunUntil(() => ready, 10));

			var shake = new Handshake(new BoutSetting(new BoutData(0, 10), new[] { new PlayerData(Dataset.userUniqueId, new WrestlerCard[0]) }));
			shake.WriteToChannel(channel);
			byte[] sent = channel.outgoingStream.ToArray();
			channel.NewSession(null);
			Assert.Equal(0, channel.outgoingStream.Length);
			Assert.True(Game.RunUntil(() => received != null, 10));
			Assert.Equal(sent, received);
			var back = (Handshake)SerializedData.Read(new BinaryReader(new MemoryStream(received)));
			Assert.True(back.setting.players[0].IsLocalPlayer);
			Assert.True(channel.IsHandshaking());

			// closed, the channel hears no more of the dataset that a channel opened again on it still hears
			int heardWhenClosed = 0;
			channel.onSessionData += (ours, data) => heardWhenClosed++;
			channel.CloseChannel();
			var again = WTChannel.CreateChannel(MetaGame.meta.messenger, "999999", true);
			int heard = 0;
			again.onSessionData += (ours, data) => heard++;
			again.OpenChannel();
			Assert.True(Game.RunUntil(() => again.ready, 10));
			heard = 0;
			shake.WriteToChannel(again);
			again.NewSession(null);
			Assert.True(Game.RunUntil(() => heard > 0, 10));
			Assert.Equal(0, heardWhenClosed);
		}
	}
	/// <summary>
	/// The hand-over: two players, each a play process of its own (one process holds one player: Match,
	/// the channel's uid and the metagame are static), challenge each other through one server. Each side's move
	/// goes out as TurnData and is played back on the other side, which then moves, until a team is out: each side
	/// names the other's result and sends its Goodbye, which the side still in the ring reads (a side that has left the
	/// ring has closed its channel).
	/// </summary>
	[Fact]
	public void TurnsPassBetweenTwoPlayersThroughTheChannel()
	{
		var server = new Server();
		server.Start();
		string dir = Path.Combine(Path.GetTempPath(), "pvp-" + Guid.NewGuid().ToString("N"));
		var players = new List<(Process process, StringBuilder log)>();
		try
		{
			foreach (string other in new[] { "100002", "100001" })
			{
				Directory.CreateDirectory(dir);
				string script = Path.Combine(dir, other + ".txt");
				File.WriteAllText(script, "wait 5\ncall \"Canvas(tabstartscreen)\" StartScreen OnOpenDevTools\nwait 1\n" +
					"call matchNum InputField set_text 1\ncall boutNum InputField set_text 11\ncall pvpUserId InputField set_text " + other +
					"\ncall DebugMenu DebugMenu OnPvpChallenge\nwait 3\nkey tab\nwait 150\nquit\n");
				var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
				foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "play.dll"), "--server", server.url,
					"--data", Path.Combine(dir, other), "--tables", Game.FindTables(), "--script", script })
					start.ArgumentList.Add(arg);
				var log = new StringBuilder();
				var process = new Process { StartInfo = start };
				process.OutputDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
				process.ErrorDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				players.Add((process, log));
				// the first to connect is uid 100001
				Assert.True(SpinWait.SpinUntil(() => { lock (log) return log.ToString().Contains("MetaGame: ready"); }, 60000));
			}
			Func<int, string> text = i => { lock (players[i].log) return players[i].log.ToString(); };
			Assert.True(SpinWait.SpinUntil(() => text(0).Contains("transmission data sent: AQA=") && text(1).Contains("transmission data sent: AQA="), 170000),
				"each side sends its Goodbye");
			Assert.True(text(0).Contains("transmission data received: AQA=") || text(1).Contains("transmission data received: AQA="),
				"the side still in the ring reads the other's Goodbye");
			foreach (int i in new[] { 0, 1 })
			{
				Assert.DoesNotContain("Exception", text(i));
				Assert.Contains("transition.To=WaitingForTurnData, using RecordingComplete", text(i));
				Assert.Contains("transition.From=WaitingForTurnData, transition.To=StartPlayback, using FoundTurn", text(i));
			}
			var results = new[] { 0, 1 }.Select(i => text(i).Contains("Game Over! Player1 wins!") ? 1 : text(i).Contains("Game Over! Player2 wins!") ? 2 : 0);
			Assert.Equal(new[] { 1, 2 }, results.OrderBy(r => r));
		}
		finally
		{
			foreach (var player in players)
				if (!player.process.HasExited)
					player.process.Kill(true);
			server.Stop();
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}
	}
}
