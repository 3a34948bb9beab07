/*
 * Defines a binary message format for match records. Each message is an Int16 type tag followed by
 * fields that the concrete class writes in a fixed order, and its BinaryReader constructor must
 * read them back in that same order. On first use, Initialise reflects over the assembly's
 * exported non-abstract subclasses and keys each class's reader constructor by the tag its static
 * GetSerializedDataType returns. Read takes the tag, and Make calls the matching constructor.
 * SubObject payloads are nested inside messages without a tag of their own. Each event class below
 * pairs GetSerializedDataType with a DataType override, captures wrestler or match state when it
 * is recorded, and applies it back to the scene in Replay.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Brameren;
using System.Reflection;

/// <summary>
/// Initialise registers a subclass only if it has a public constructor taking a BinaryReader and a
/// public static parameterless GetSerializedDataType. This base reader constructor reads nothing,
/// because Read has already taken the tag.
/// </summary>
public abstract class SerializedData
{
    /// <summary>
    /// Nested payloads write no tag. The enclosing message calls their Serialize and reader
    /// constructor in place, so write order and read order must match.
    /// </summary>
    public abstract class SubObject {
        public abstract void Serialize(BinaryWriter writeTo);
        public SubObject() {}
        public SubObject(BinaryReader reader) {}
	}
    public abstract SerializedDataType DataType { get; }

    public SerializedData() { }

    public SerializedData(BinaryReader reader) { }

    /// <summary>
    /// Maps each tag to its BinaryReader constructor. Initialise fills it once.
    /// </summary>
    private static Dictionary<SerializedDataType, ConstructorInfo> constructorsForEventTypes;

    /// <summary>
    /// One-element argument array shared by all Make calls. Its slot is overwritten with the
    /// current reader before each Invoke.
    /// </summary>
    private static object[] constructorParams;

    private static bool initialised = false;

	/// <summary>
	/// Builds the table before any static member, such as Read or Make, is used.
	/// </summary>
	static SerializedData() {
		Initialise();
	}

    public static void Initialise()
    {
        // Repeated calls do nothing after the first one.
        if (!initialised)
        {
            initialised = true;

            Type[] readerTypeParam = { typeof(BinaryReader) };
            Type[] noParams = {};
            constructorParams = new object[1];

            constructorsForEventTypes = new Dictionary<SerializedDataType, ConstructorInfo>();

            Assembly a = Assembly.GetExecutingAssembly();
            // GetExportedTypes lists only public types, so a non-public subclass is never
            // registered and Make reports its tag as unrecognised.
            foreach (Type eventType in a.GetExportedTypes())
            {
                if (eventType.IsSubclassOf(typeof(SerializedData)) && !eventType.IsAbstract)
                {
                    ConstructorInfo constructor = eventType.GetConstructor(readerTypeParam);
                    MethodInfo serializedDataTypeMethod = eventType.GetMethod("GetSerializedDataType", BindingFlags.Public | BindingFlags.Static, null, noParams, null);
                    // Invoking with a null target works because the method is looked up as public
                    // static with no parameters. If two classes return the same tag, the one
                    // enumerated later overwrites the earlier one.
                    SerializedDataType serializedDataType = (SerializedDataType)serializedDataTypeMethod.Invoke(null, null);
                    constructorsForEventTypes[serializedDataType] = constructor;
                }
            }

        }
    }

    public virtual void Serialize(BinaryWriter writeTo)
    {
        // Writes the tag as Int16 to match ReadInt16 in Read. Subclasses call this first and then
        // append their own fields.
        writeTo.Write((Int16)DataType);
    }

    public override string ToString()
    {
        return string.Format("[EventData: DataType={0}]", DataType);
    }

	/// <summary>
	/// Expects the reader to be positioned just after the tag. An unknown tag is logged and gives
	/// null, and no further bytes are read.
	/// </summary>
	public static SerializedData Make(SerializedDataType dataType, BinaryReader reader)
	{
        ConstructorInfo constructor;
        if (constructorsForEventTypes.TryGetValue(dataType, out constructor))
        {
            constructorParams[0] = reader;
            return (SerializedData)constructor.Invoke(constructorParams);
        }
        else
        {
            Debug.LogErrorf("Unrecognized data type: {0}", dataType);
            return null;
        }
	}

    public static SerializedData Read(BinaryReader reader)
    {
        Int16 t = reader.ReadInt16();
        SerializedDataType dataType = (SerializedDataType)t;
        return Make(dataType, reader);
    }
    
    /// <summary>
    /// Wraps the stream in a new BinaryWriter on each call and does not dispose it, so the caller's
    /// stream stays open.
    /// </summary>
    public void WriteToStream(Stream stream)
    {
        BinaryWriter writer = new BinaryWriter(stream);
        Serialize(writer);
    }

    public void WriteToChannel(WTChannel channel)
    {
        WriteToStream(channel.outgoingStream);
    }

    public void WriteToChannelAsChunk(WTChannel channel)
    {
        WriteToChannel(channel);
        channel.Send();
    }

    /// <summary>
    /// Wraps one write and Send between BeginTransmission and EndTransmission on the channel.
    /// </summary>
    public void WriteToChannelAsTransmission(WTChannel channel)
    {
        channel.BeginTransmission();
        WriteToChannelAsChunk(channel);
        channel.EndTransmission();
    }

}

/// <summary>
/// Two Int32 fields, matchId then boutId. GetBoutDef resolves them through BoutDef.Find.
/// </summary>
public class BoutData : SerializedData.SubObject
{
    public int matchId;
    public int boutId;

    public BoutData(int matchId, int boutId) {
        this.matchId = matchId;
        this.boutId = boutId;
    }

    public BoutData(BinaryReader readFrom) : base (readFrom)
    {
        matchId = readFrom.ReadInt32();
        boutId = readFrom.ReadInt32();
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        writeTo.Write(matchId);
        writeTo.Write(boutId);
    }

    public BoutDef GetBoutDef() {
        return BoutDef.Find(matchId, boutId);
    }

    public override string ToString()
    {
        return String.Format("[WrestlerData matchId={0}, boutId={1}]", matchId, boutId);
    }
}

/// <summary>
/// Written as the BoutData followed by the players array, using the matching WriteArray/ReadArray
/// pair. Each element goes through PlayerData's own Serialize and reader constructor.
/// </summary>
public class BoutSetting : SerializedData.SubObject
{
    public BoutData bout;
    public PlayerData[] players;

    public BoutSetting(BoutData bout, PlayerData[] players) {
        this.bout = bout;
        this.players = players;
    }

    public BoutSetting(BinaryReader readFrom) : base (readFrom)
    {
        bout = new BoutData(readFrom);
        players = readFrom.ReadArray<PlayerData>(() => new PlayerData(readFrom));
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        bout.Serialize(writeTo);
        writeTo.WriteArray(players, p => p.Serialize(writeTo));
    }

    public override string ToString() {
        return String.Format("[BoutSetting bout={0}, players={1}]", bout, players.JoinStrings(","));
    }
}

/// <summary>
/// The player's uid string followed by their cards. Each card is written with WrestlerCard.Save and
/// read with WrestlerCard.Load.
/// </summary>
public class PlayerData : SerializedData.SubObject
{
	public string uid;
	public WrestlerCard[] cards;

	public PlayerData(string uid, WrestlerCard[] cards) {
		this.uid = uid;
		this.cards = cards;
	}

    public PlayerData(BinaryReader readFrom) : base (readFrom)
    {
        uid = readFrom.ReadString();
        cards = readFrom.ReadArray<WrestlerCard>(() => WrestlerCard.Load(readFrom));
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        writeTo.Write(uid);
        writeTo.WriteArray(cards, c => c.Save(writeTo));
    }

    /// <summary>
    /// Plain string equality against Dataset.userUniqueId.
    /// </summary>
    public bool IsLocalPlayer {
        get {
            return uid == Dataset.userUniqueId;
        }
    }

    public override string ToString()
    {
        return String.Format("[PlayerData uid={0}]", uid);
    }
}

/// <summary>
/// Stores the wrestler's rigidbody drag and mass under its registry id. Replay looks the wrestler
/// up by that id and sets both values.
/// </summary>
public class DragMassChangedEventData : RecordedTurn.EventData
{
    public int wrestlerIdentifier;
    public float drag;
    public float mass;

    public DragMassChangedEventData(RecordingContext context, Wrestler wrestler) : base(context)
    {
        // Replay can only find the wrestler if the same id has been registered to the same
        // wrestler, as StaticStateEventData.Replay does.
        wrestlerIdentifier = context.registry.GetId<Wrestler>(wrestler);
        drag = wrestler.rigidbody.drag;
        mass = wrestler.rigidbody.mass;
    }

    public DragMassChangedEventData(BinaryReader readFrom) : base(readFrom)
    {
        wrestlerIdentifier = readFrom.ReadInt32();
        drag = readFrom.ReadSingle();
        mass = readFrom.ReadSingle();
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.WrestlerDragMass;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
        writeTo.Write(wrestlerIdentifier);
        writeTo.Write(drag);
        writeTo.Write(mass);
    }

    public override void Replay(ReplayContext context)
    {
        Wrestler wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
        wrestler.rigidbody.drag = drag;
        wrestler.rigidbody.mass = mass;
    }

    public override string ToString()
    {
        return string.Format("[DragMassChangedEventData: base={0}, wrestlerIdentifier={1}, drag={2}, mass={3}]", base.ToString(), wrestlerIdentifier, drag, mass);
    }
}

/// <summary>
/// Has no fields of its own. Replaying it sets moveComplete on the context.
/// </summary>
public class EndMoveEventData : RecordedTurn.EventData
{
    public EndMoveEventData(RecordingContext context) : base(context)
    {        
    }

    public EndMoveEventData(BinaryReader readFrom) : base(readFrom)
    {
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.EndMove;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
    }

    public override void Replay(ReplayContext context)
    {
        context.moveComplete = true;
    }

    public override string ToString()
    {
        return string.Format("[EndMoveEventData base={0}]", base.ToString());
    }
}

public class FlingEventData : RecordedTurn.EventData
{
    public int wrestlerIdentifier;
    public Vector2 flingVector;
    public bool usingCountdown;

    public FlingEventData(RecordingContext context, Wrestler wrestler, Vector2 flingVector, bool usingCountdown) : base(context)
    {
        wrestlerIdentifier = context.registry.GetId<Wrestler>(wrestler);
        this.flingVector = flingVector;
        this.usingCountdown = usingCountdown;
    }

    public FlingEventData(BinaryReader readFrom) : base(readFrom)
    {
        wrestlerIdentifier = readFrom.ReadInt32();
        flingVector = readFrom.ReadVector2();
        usingCountdown = readFrom.ReadBoolean();
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.Fling;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
        writeTo.Write(wrestlerIdentifier);
        writeTo.Write(flingVector);
        writeTo.Write(usingCountdown);
    }

    public override void Replay(ReplayContext context)
    {
        // The fling vector always goes to the context; the countdown branch only adjusts charge.
        context.flingVector = this.flingVector;
        if (usingCountdown)
        {
            Wrestler wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
            // Charge is set to zero for the replay and set back to chargeTime when the controller
            // raises onReplayComplete.
            wrestler.SetCharge(0);
            if (!wrestler.usingCountdown)
            {
                // Called only when the wrestler is not already using the countdown.
                wrestler.TogglePlayerCountdown(false);
            }

            // The restore callback removes itself, so each replay leaves none behind.
            System.Action restore = null;
            restore = delegate { context.controller.onReplayComplete -= restore; wrestler.SetCharge(wrestler.chargeTime); };
            context.controller.onReplayComplete += restore;
        }
    }

    public override string ToString()
    {
        return string.Format("[FlingEventData: wrestlerIdentifier={0}, flingVector={1}, usingCountdown={2}, base={3}]", wrestlerIdentifier, flingVector, usingCountdown, base.ToString());
    }
}

/// <summary>
/// Stores the resulting hit points, not a change in them. Replay works out the difference from the
/// wrestler's current hit points.
/// </summary>
public class HealthEventData : RecordedTurn.EventData
{
    public int wrestlerIdentifier;
    public int newHealth;
    public string attackId;
    public Vector2 position;  // in case we need to deal damage when there is no attack id

    public HealthEventData(RecordingContext context, Wrestler wrestler, string attackId, Vector2 position) : base(context)
    {
        this.wrestlerIdentifier = context.registry.GetId<Wrestler>(wrestler);
        this.newHealth = wrestler.health.hitPoints;
        this.attackId = attackId;
        this.position = position;
    }

    public HealthEventData(BinaryReader readFrom) : base(readFrom)
    {
        wrestlerIdentifier = readFrom.ReadInt32();
        newHealth = readFrom.ReadInt32();
        attackId = readFrom.ReadString();
        position = readFrom.ReadVector2();
    }
    

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.Health;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
        writeTo.Write(wrestlerIdentifier);
        writeTo.Write(newHealth);
        writeTo.Write(attackId);
        writeTo.Write(position);
    }

    public override void Replay(ReplayContext context)
    {
        Wrestler wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
        // Example: a stored 70 against a current 100 applies 30 damage using the recorded attack
        // and position. A stored 100 against a current 70 heals 30. Equal values take the heal
        // branch with an amount of 0.
        if (newHealth < wrestler.health.hitPoints)
        {
            // damage
            WrestlerHealth.DamageMessage message = WrestlerHealth.DamageMessage.GetFromPool();
            // The message is taken from a pool and returned right after the damage call.
            message.attack = Attacks.instance.GetAttack(attackId);
            message.attackPos = position;
            wrestler.health.ApplyDamageWithoutDiscounting(wrestler.health.hitPoints - newHealth, message, true);
            message.ReturnToPool();
        }
        else
        {
            wrestler.health.ApplyHeal(newHealth - wrestler.health.hitPoints, null, true);
        }
    }

    public override string ToString()
    {
        return string.Format("[HealthEventData: base={0}, wrestlerIdentifier={1}, newHealth={2}, attackId={3}]", base.ToString(), wrestlerIdentifier, newHealth, attackId);
    }
}

/// <summary>
/// Adds no fields beyond the base event data, and its Replay does nothing.
/// </summary>
public class HeartbeatEventData : RecordedTurn.EventData
{
    public HeartbeatEventData(RecordingContext context) : base(context)
    {
    }

    public HeartbeatEventData(BinaryReader readFrom) : base(readFrom)
    {
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.Heartbeat;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
    }

    public override void Replay(ReplayContext context)
    {
    }

    public override string ToString()
    {
        return string.Format("[HeartbeatEventData: base={0}]", base.ToString());
    }
}

/// <summary>
/// Adds no fields beyond the base event data, and its Replay does nothing.
/// </summary>
public class QuitEventData : RecordedTurn.EventData
{    
    public QuitEventData(RecordingContext context) : base(context)
    {        
    }

    public QuitEventData(BinaryReader readFrom) : base(readFrom)
    {
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.Quit;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
    }

    public override void Replay(ReplayContext context)
    {
    }

    public override string ToString()
    {
        return string.Format("[QuitEventData: base={0}]", base.ToString());
    }
}

/// <summary>
/// Snapshot of every team's wrestlers: card id, def id, registry id, hit points, active flag and
/// charge. Replay restores each wrestler and registers its game object under the recorded id, so
/// later events that look wrestlers up by id can find them.
/// </summary>
public class StaticStateEventData : RecordedTurn.EventData
{
    public class PlayerData
    {
        public string uid;
        public WrestlerData[] wrestlerData;

        public override string ToString()
        {
            return string.Format("[PlayerData: uid={0}, wrestlerData={1}]", uid, wrestlerData.JoinStrings(","));
        }
    }

    public class WrestlerData
    {
        public int cardId;
        public string defId;
        public int addressableId;
        public int health;
        public bool active;
        public short charge;

        public override string ToString()
        {
            return string.Format("[WrestlerData: cardId={0}, defId={1}, addressableId={2} health={3}, active={4}, charge={5}]", cardId, defId, addressableId, health, active, charge);
        }
    }

    public PlayerData[] players;

    public StaticStateEventData(RecordingContext context) : base(context)
    {
        IGamesMaster gamesMaster = Match.instance.gamesMaster;
        players = new PlayerData[gamesMaster.Teams.Count];
        for (int i = 0; i < gamesMaster.Teams.Count; i++)
        {
            PlayerData p = players[i] = new PlayerData();
            Team team = gamesMaster.Teams[i];
            p.uid = team.uid;
            int wrestlerCount = team.GetWrestlerCount(false);
            p.wrestlerData = new WrestlerData[wrestlerCount];
            for (int j = 0; j < wrestlerCount; j++) {
                WrestlerData wd = p.wrestlerData[j] = new WrestlerData();
                Wrestler wrestler = team.GetWrestler(j, false);
                // A wrestler without a card is stored as cardId -1.
                wd.cardId = wrestler.card == null ? -1 : wrestler.card.id;
                wd.defId = wrestler.def.id;
                wd.addressableId = context.registry.GetId(wrestler.gameObject);
                wd.health = wrestler.health.hitPoints;
                wd.active = wrestler.isActive;
                // Charge is cast to short here and read back with ReadInt16.
                wd.charge = (short)wrestler.charge;
            }
        }
    }

    /// <summary>
    /// Layout is an Int32 player count, then for each player a uid and an Int32 wrestler count,
    /// then six fields per wrestler in Serialize's order. A negative count throws
    /// InvalidDataException.
    /// </summary>
    public StaticStateEventData(BinaryReader readFrom) : base(readFrom)
    {
        int playerCount = readFrom.ReadInt32();
        if (playerCount < 0)
        {
            throw new InvalidDataException("Negative player count: " + playerCount);
        }
        List<PlayerData> playerList = new List<PlayerData>();
        for (int i = 0; i < playerCount; i++) {
            PlayerData p = new PlayerData();
            p.uid = readFrom.ReadString();
            int wrestlerDataCount = readFrom.ReadInt32();
            if (wrestlerDataCount < 0)
            {
                throw new InvalidDataException("Negative wrestler data count: " + wrestlerDataCount);
            }
            List<WrestlerData> wrestlerList = new List<WrestlerData>();
            for (int j = 0; j < wrestlerDataCount; j++) {
                WrestlerData wd = new WrestlerData();
                wd.cardId = readFrom.ReadInt32();
                wd.defId = readFrom.ReadString();
                wd.addressableId = readFrom.ReadInt32();
                wd.health = readFrom.ReadInt32();
                wd.active = readFrom.ReadBoolean();
                wd.charge = readFrom.ReadInt16();
                wrestlerList.Add(wd);
            }
            p.wrestlerData = wrestlerList.ToArray();
            playerList.Add(p);
        }
        players = playerList.ToArray();
    }
    
    public override string ToString()
    {
        return string.Format("[StaticStateEventData: players={0}, base={1}]", players.JoinStrings(","), base.ToString());
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.StaticState;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
        writeTo.Write(players.Length);
        for (int i = 0; i < players.Length; i++) {
            PlayerData p = players[i];
            writeTo.Write(p.uid);
            writeTo.Write(p.wrestlerData.Length);
            for (int j = 0; j < p.wrestlerData.Length; j++) {
                WrestlerData wd = players[i].wrestlerData[j];                
                writeTo.Write(wd.cardId);
                writeTo.Write(wd.defId);
                writeTo.Write(wd.addressableId);
                writeTo.Write(wd.health);
                writeTo.Write(wd.active);
                writeTo.Write(wd.charge);
            }
        }
    }

    public override void Replay(ReplayContext context)
    {
        for (int i = 0; i < players.Length; i++)
        {
            PlayerData p = players[i];
            Team team = Match.instance.GetTeamForUid(p.uid);

            for (int j = 0; j < p.wrestlerData.Length; j++)
            {
                WrestlerData wd = players[i].wrestlerData[j];

                // Do not search by cardId here. It is possible that in BFS, we will have more cards than are actually
                // in flight, but the rule is to replay the ability with the best card. This matching by def.id should
                // be more than adequate.
                Wrestler wrestler = team.AnyWrestler(false, w => w.def.id == wd.defId);
                wrestler.health.SetHitPointsNoReadability(wd.health);
                // Health above zero revives the wrestler. Zero or less removes a wrestler that is
                // not already dead and leaves a dead one as it is.
                if (wd.health > 0)
                {
                    wrestler.MakeNotDead();
                }
                else if (!wrestler.dead)
                {
                    // this is an odd situation, but it's actually possible.
                    wrestler.CeaseToHaveEverExisted();
                }                
                wrestler.SetCharge(wd.charge);
                // Only when frame is 0 does a wrestler recorded as active, but not active now,
                // become active through SkipGosUntil.
                if (frame == 0 && wd.active && !wrestler.isActive)
                {
                    // if they are the active wrestler, do so.
                    Match.instance.SkipGosUntil(wrestler);                    
                }
                // Maps the recorded addressableId to this scene object, so later events in the
                // stream can find it.
                context.registry.Register(wrestler.gameObject, wd.addressableId);
            }
        }
    }
}

/// <summary>
/// Header event holding the build string, format version, match and bout ids, and the team uids.
/// Replay never stops on a mismatch; it only logs an error for a different match or bout, or for a
/// streamDataVersion that differs from dataVersion.
/// </summary>
public class StreamDescriptionEventData : RecordedTurn.EventData
{
    public class PlayerData
    {
        public string uid;
        public override string ToString()
        {
            return string.Format("[PlayerData: uid={0}]", uid);
        }
    }

    /// <summary>
    /// A stream written with a different value only causes the error log in Replay.
    /// </summary>
    private const int dataVersion = 1;
    public string buildVersion;
    public int streamDataVersion;
    public int match;
    public int bout;
    public PlayerData[] players;

    public StreamDescriptionEventData(RecordingContext context) : base(context)
    {
        buildVersion = "16274";
        streamDataVersion = dataVersion;
        match = BoutProgress.instance.MatchID;
        bout = BoutProgress.instance.BoutID;
        IGamesMaster gamesMaster = Match.instance.gamesMaster;
        players = new PlayerData[gamesMaster.Teams.Count];
        for (int i = 0; i < gamesMaster.Teams.Count; i++)
        {
            PlayerData p = players[i] = new PlayerData();
            Team team = gamesMaster.Teams[i];
            p.uid = team.uid;
        }
    }

    /// <summary>
    /// Read order mirrors Serialize: build string, three Int32 values, then the counted uids. A
    /// negative count throws.
    /// </summary>
    public StreamDescriptionEventData(BinaryReader readFrom) : base(readFrom)
    {
        buildVersion = readFrom.ReadString();
        streamDataVersion = readFrom.ReadInt32();
        match = readFrom.ReadInt32();
        bout = readFrom.ReadInt32();
        int playerCount = readFrom.ReadInt32();
        if (playerCount < 0)
        {
            throw new InvalidDataException("Negative player count: " + playerCount);
        }
        List<PlayerData> playerList = new List<PlayerData>();
        for (int i = 0; i < playerCount; i++)
        {
            PlayerData p = new PlayerData();
            p.uid = readFrom.ReadString();
            playerList.Add(p);
        }
        players = playerList.ToArray();
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.StreamDescription;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);


        writeTo.Write(buildVersion);
        writeTo.Write(streamDataVersion);
        writeTo.Write(match);
        writeTo.Write(bout);
        writeTo.Write(players.Length);
        for (int i = 0; i < players.Length; i++)
        {
            PlayerData p = players[i];
            writeTo.Write(p.uid);
        }
    }

    public override void Replay(ReplayContext context)
    {
        if (BoutProgress.instance.MatchID != match || BoutProgress.instance.BoutID != bout)
        {
            Debug.LogErrorf("/({0}): match / bout in stream do not match current match / bout.", this);
        }
        if (streamDataVersion != dataVersion)
        {
            Debug.LogErrorf("/({0}): stream data version ({1}) doesn't match current data version ({2}).", this, streamDataVersion, dataVersion);
        }
    }

    public override string ToString()
    {
        return string.Format("[StreamDescriptionEventData: dataVersion={0}, buildVersion={1}, streamDataVersion={2}, match={3}, bout={4}, players={5}, base={6}]", dataVersion, buildVersion, streamDataVersion, match, bout, players.JoinStrings(","), base.ToString());
    }
}

/// <summary>
/// Position and velocity are written as four raw floats, x then y for each.
/// </summary>
public class WrestlerStateEventData : RecordedTurn.EventData
{
    public int wrestlerIdentifier;
    public Vector2 position;
    public Vector2 velocity;

    public WrestlerStateEventData(RecordingContext context, Wrestler wrestler) : base(context)
    {
        this.position = wrestler.position;
        this.velocity = wrestler.velocity;
        this.wrestlerIdentifier = context.registry.GetId(wrestler.gameObject);
    }

    public WrestlerStateEventData(BinaryReader readFrom) : base(readFrom)
    {
        wrestlerIdentifier = readFrom.ReadInt32();
        position = new Vector2(readFrom.ReadSingle(), readFrom.ReadSingle());
        velocity = new Vector2(readFrom.ReadSingle(), readFrom.ReadSingle());
    }

    public override SerializedDataType DataType
    {
        get { return GetSerializedDataType(); }
    }

    public static SerializedDataType GetSerializedDataType()
    {
        return SerializedDataType.WrestlerState;
    }

    public override void Serialize(BinaryWriter writeTo)
    {
        base.Serialize(writeTo);
        writeTo.Write(wrestlerIdentifier);
        writeTo.Write(position.x);
        writeTo.Write(position.y);
        writeTo.Write(velocity.x);
        writeTo.Write(velocity.y);
    }

    public override void Replay(ReplayContext context)
    {
        Wrestler wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
        wrestler.position = position;
        wrestler.velocity = velocity;
    }

    public override string ToString()
    {
        return string.Format("[WrestlerStateEventData: wrestlerIdentifier={0}, position={1}, velocity={2}, base={3}]", wrestlerIdentifier, position, velocity, base.ToString());
    }
}
