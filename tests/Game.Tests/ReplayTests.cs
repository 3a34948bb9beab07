using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Brameren;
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
	/// Job 1: with recordAllMoves on, the first fling of the first bout is recorded; a heal during the move
	/// (no attack, no damage message) is recorded too; the move written out and read back gives the same records,
	/// and Ctrl+Space plays it back to the same end (Sly's health).
	/// </summary>
	[Fact]
	public void RecordedMoveReadsBackAndReplays()
	{
		using (var game = new Booted())
		{
			DebugSettings.instance.recordAllMoves = true;
			UnityEngine.Object.FindObjectOfType<StartScreen>().OnPlay();
			Assert.True(Game.RunUntil(() => Match.instance != null, 10));
			Match m = Match.instance;
			ReplayController c = m.replayController;
			Assert.True(Fast(() => m.canFling && !m.stingers.playerTurnStinger.gameObject.activeSelf));
			PointerInput.Drag(new Vector2(540, 1339), new Vector2(540, 581));
			Assert.True(Fast(() => State(c) == ReplayController.FSMState.Recording));
			m.activeWrestler.health.ApplyHeal(1, null, false);
			Assert.True(Fast(() => State(c) == ReplayController.FSMState.Idle && m.canFling));
			Wrestler sly = m.GetTeam(2).GetWrestler(0, false);
			int hp = sly.health.hitPoints;

			var ctx = (RecordingContext)typeof(ReplayController).GetField("recordingContext", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);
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

			EngineHost.PressKey(KeyCode.LeftControl);
			EngineHost.PressKey(KeyCode.Space);
			Assert.True(Fast(() => c.IsReplaying, 2));
			Assert.True(Fast(() => !c.IsReplaying && m.canFling));
			Assert.Equal(hp, sly.health.hitPoints);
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
		}
	}
}
