/*
 * Records each match move as a stream of events and plays recorded moves back. In
 * player-versus-player play it also sends and receives those streams over a channel to an
 * opponent. Setup builds the state machine and, when an opponent id is set, opens the channel
 * before firing Start, so the first transition can pick either the local Idle path or the PvP
 * handshake path. Channel callbacks never fire triggers; they set fields such as channelReady,
 * transmissionHeader, handShake and replayContext, which state update handlers polled from
 * FixedUpdate then read. Recording starts on the match's fling event and ends on its turn-complete
 * event, while playback replays one recorded frame per fixed step.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Stateless;
using Brameren;
using UnityEngine.UI;

/// <summary>
/// Save/Replay match functionality.
///
/// ReplayController is used both for Save/Replay and for Player-Vs-Player (PvP) features.
/// Before a match can proceed, all parties must agree on certain constraints
/// (specified as a BoutSetting instance):
///
///   <see cref="boutSetting"/>
///
/// Use outgoingStream to read all recorded output. Initialise incomingStream with the contents of
/// outgoingStream when replaying.
/// </summary>
public class ReplayController : MonoBehaviour
{
    /// <summary>
    /// States of the controller's machine. Start branches to Idle for local play or to
    /// WaitForChannel for PvP. Probing through SetupBout negotiate the opponent handshake,
    /// StartPlayback through FinalizePlayback replay a received move, and AwaitLocalMove through
    /// FinalizeRecording capture a local move.
    /// </summary>
    public enum FSMState {
        Start,
        Idle,
        WaitForChannel,
        Probing,
        OfferingHand,
        WaitingForHandshake,
        ShakingHand,
        SetupBout,
        WaitingForTurnData,
        StartPlayback,
        Playback,
        Stalled,
        FinalizePlayback,
        AwaitLocalMove,
        StartRecording,
        Recording,
        FinalizeRecording
    };

    /// <summary>
    /// Triggers are fired by state entry and update handlers and by match callbacks. Several are
    /// permitted from more than one state, and PermitIf guards choose the destination.
    /// </summary>
    public enum FSMTrigger {
        Start,
        ChannelReady,
        NoData,
        OfferedOurHand,
        ReceiveOffer,
        HandShaken,
        FoundTurn,
        BoutSetupComplete,
        Play,
        ArrowAnimationComplete,
        Stall,
        Resume,
        EndPlayback,
        PlaybackComplete,
        Record,
        StartRecordingMove,
        EndRecording,
        RecordingComplete
    };

	/// <summary>
	/// Raised when the replayed fling arrow finishes animating, before the replayed velocity is put
	/// back.
	/// </summary>
	public System.Action onFlingAnimationComplete;
	/// <summary>
	/// Raised on every entry into Playback, including a resume from Stalled.
	/// </summary>
	public System.Action onReplayStart;
	/// <summary>
	/// Raised once the match reaches stasis after a replayed move, after physics has been restored.
	/// </summary>
	public System.Action onReplayComplete;

    /// <summary>
    /// Assigned from this GameObject's Match component when recording events are subscribed.
    /// Recording and playback handlers depend on that subscription having run.
    /// </summary>
    private Match match;

    private StateMachine<FSMState, FSMTrigger> _stateMachine;
    private RecordingContext recordingContext;
    private ReplayContext replayContext;
    /// <summary>
    /// Wrestler lightened during replay; RestorePhysics gives it back startMass.
    /// </summary>
    private Wrestler activeWrestler;
    private float startMass;
    /// <summary>
    /// Recording frame of the last PvP flush. The value -1 lets the first flush happen as soon as
    /// the frame passes FLUSH_FRAMES_PERIOD - 1.
    /// </summary>
    private int lastFlushFrame = -1;
    /// <summary>
    /// Vector from the most recent onFlingReady, written as the FlingEvent when recording starts.
    /// </summary>
    private Vector2 lastFlingVector = Vector2.zero;

    public BoutSetting boutSetting { get; set; } // bout setup data that must be identical on both sides, e.g. difficulty

    /// <summary>
    /// A PvP flush happens when the recording frame exceeds the last flush frame by more than this.
    /// Starting from -1 and checked every frame, flushes land on frames 6, 13, 20 and so on.
    /// </summary>
    private const int FLUSH_FRAMES_PERIOD = 6;
    /// <summary>
    /// Seconds SetupBout waits after signalling bout setup before moving on to playback.
    /// </summary>
    private const float DELAY_AFTER_BOUT_SETUP = 0.1f;

    private Brameren.WTChannel channel;
    /// <summary>
    /// Set at the end of Setup; Start skips Setup when it is already true.
    /// </summary>
    private bool setup = false;

    // First data in stream, save for replay, saves us from rehashing meta-data
    private SerializedData transmissionHeader;
    /// <summary>
    /// Set by the channel's ready callback and polled by WaitForChannel's update, which then fires
    /// ChannelReady. It also makes DataReceived ignore our own data.
    /// </summary>
    private bool channelReady = false;
    /// <summary>
    /// When true, WaitingForTurnData and Playback skip received data, and StartPlayback performs an
    /// automatic fling instead of replaying.
    /// </summary>
    private bool debugAutoRemotePlayer = false;

	/// <summary>
	/// PvP mode depends only on whether SetupChannel created a channel, so it is fixed once Setup
	/// has run.
	/// </summary>
	public bool IsPvP { get { return channel != null; } }

    private bool OurTurnNext
    {
        get
        {
            // Before a match or active wrestler exists, it is our turn when the first player of
            // the agreed handshake is local.
            if(!Match.instance || !Match.instance.activeWrestler)
            {
                if(this.handShake != null)
                    return this.handShake.setting.players[0].IsLocalPlayer;
            }
            // Otherwise it is our turn when the active wrestler's team uid differs from the local
            // user's id.
            return (Match.instance.activeWrestler.team.uid != Brameren.Dataset.userUniqueId);
        }
    }

    /// <summary>
    /// True from StartPlayback through FinalizePlayback, including while Stalled.
    /// </summary>
    public bool IsReplaying
    {
        get
        {
            return _stateMachine.State == FSMState.FinalizePlayback ||
                _stateMachine.State == FSMState.Playback ||
                _stateMachine.State == FSMState.Stalled ||
                _stateMachine.State == FSMState.StartPlayback;
        }
    }

    /// <summary>
    /// True from StartRecording through FinalizeRecording; IfRecording gates event creation on it.
    /// </summary>
    public bool IsRecording
    {
        get
        {
            return _stateMachine.State == FSMState.FinalizeRecording ||
                _stateMachine.State == FSMState.Recording ||
                _stateMachine.State == FSMState.StartRecording;
        }
    }

    /// <summary>
    /// A ReplayContext exists once a TurnData transmission has started arriving, or once the
    /// Ctrl+Space debug path has built one.
    /// </summary>
    public bool HaveTurnData { get { return replayContext != null; } }

    /// <summary>
    /// Latch for ReadyForBoutSetup. Once it is set, OnReadyForBoutSetup runs actions at once
    /// instead of queueing them.
    /// </summary>
    private bool readyForBoutSetupSetup = false;
	private System.Action onReadyForBoutSetup;

	/// <summary>
	/// Sets the latch, then runs the queued actions once and clears the queue. Later calls from the
	/// Idle, SetupBout, AwaitLocalMove or StartPlayback entries therefore do not rerun them.
	/// </summary>
	void ReadyForBoutSetup()
	{
		readyForBoutSetupSetup = true;
		if( onReadyForBoutSetup != null ){
			onReadyForBoutSetup();
			onReadyForBoutSetup = null;
		}
	}

	/// <summary>
	/// Registers work that needs the bout to be set up. It runs now if setup has already been
	/// signalled; otherwise it runs at the first ReadyForBoutSetup call.
	/// </summary>
	public void OnReadyForBoutSetup( System.Action action )
	{
		if( readyForBoutSetupSetup ){
			action();
		}else{
			onReadyForBoutSetup += action;
		}
	}

    void Start ()
    {
        if(!setup)
            Setup();
    }

    /// <summary>
    /// Closes the PvP channel along with the component; local play has no channel to close.
    /// </summary>
    void OnDestroy()
    {
        if(channel != null)
            channel.CloseChannel();
    }

    public void Setup()
    {
        if(!setup)
        {
            // The channel must exist before Start fires, because the guards on the Start
            // transition read IsPvP.
            SetupStateMachine();
            SetupChannel();
            _stateMachine.Fire(FSMTrigger.Start);

            setup = true; // setup only once per instance
        }
    }

    private void SetupStateMachine()
    {
        lastFlingVector = Vector2.zero;
        SerializedData.Initialise();
        ConfigureStateMachine();
    }

    private void SetupChannel()
    {
        Debug.Logf(this, "/({0}): ReplayController MetaGame.pvpWithUserId={1}", this, MetaGame.pvpWithUserId);
        // A non-null opponent id switches the controller into PvP. All handlers are attached
        // before OpenChannel is called.
        if(MetaGame.pvpWithUserId != null)
        {
            channel = WTChannel.CreateChannel(MetaGame.meta.messenger, MetaGame.pvpWithUserId, true);
            channel.onReady += ChannelReady;
            channel.onSessionData += SessionData;
            channel.onTransmissionStarted += TransmissionBegin;
            channel.onTransmissionEnded += TransmissionEnd;
            channel.onTransmissionData += DataReceived;
            channel.OpenChannel();
        }
    }

    /// <summary>
    /// In PvP, bout progress is configured from boutSetting, which must already hold the agreed
    /// setting. Event subscription is deferred until the match finishes its setup.
    /// </summary>
    public void PrepareBout()
    {
        if(IsPvP)
        {
            SingletonComponent<BoutProgress>.instance.Configure(boutSetting.bout.GetBoutDef());
        }
        Match.instance.onSetupComplete += () => { SubcribeToRecordingEvents(); };
    }

    /// <summary>
    /// Builds a bout setting for the current round's match and bout with one player (an offer) or
    /// two (an acceptance). It writes that setting to the channel as a Handshake and returns it.
    /// </summary>
    private Handshake WriteHandshake(PlayerData p1, PlayerData p2)
    {
        BoutData boutData = new BoutData(MetaGame.round.bout.matchId, MetaGame.round.bout.boutId);
        BoutSetting ourSetting = new BoutSetting(boutData, p2 == null
            ? new PlayerData[] { p1 }
            : new PlayerData[] { p1, p2 });
        Handshake shake = new Handshake(ourSetting);
        shake.WriteToChannel(channel);
        return shake;
    }

    private void ChannelReady()
    {
        Debug.Logf(this, "({0}): ChannelReady", this);
        // called on both sides... proceed to opening new session
        channelReady = true; // signal main thread
    }

    /// <summary>
    /// An opponent's one-player offer and the agreed two-player handshake. SessionData fills both,
    /// and Probing and OurTurnNext read them.
    /// </summary>
    private Handshake handOfferedToUs = null;
    private Handshake handShake = null;

    /// <summary>
    /// Reads the session's first write as a Handshake. A two-player handshake is the agreed setting
    /// and is adopted. A one-player handshake counts as an offer only when its player is not local,
    /// so reading back our own offer changes nothing.
    /// </summary>
    private void SessionData(bool ours, string data)
    {
        // first write, signals new session
        Handshake shake = (Handshake) SerializedData.Read(new BinaryReader(channel.incomingStream));
        Debug.Logf(this, "({0}): ReplayController session data (ours={1}) handshake={2}", this, ours, shake);
        if(shake.setting.players.Length == 2)
        {
            this.boutSetting = shake.setting;
            this.handShake = shake;
        }else if(!shake.setting.players[0].IsLocalPlayer)
        {
            handOfferedToUs = shake;
        }
    }

    private void TransmissionBegin(bool ours)
    {
        Debug.Logf("WT: transmission begin, ours={0}", ours);
        // Each new transmission clears the header, so DataReceived treats that transmission's
        // first data as its header.
        transmissionHeader = null;
    }

    private void TransmissionEnd(bool ours)
    {
        Debug.Logf("WT: transmission end, ours={0}", ours);
    }

    private void DataReceived(bool ours, string data)
    {
        Debug.Logf("WT: Data received, ours={0}, data={1}, boutSetting={2}", ours, data, boutSetting);
        // Once the channel is ready, our own sent data is ignored. Before that, our earlier
        // transmissions are read too, so Probing can see the header of what we last sent.
        if(ours && channelReady)
            return;
        
        // The first readable item of a transmission becomes its header. An empty stream or a read
        // exception leaves the header null, so the next data is tried as a header again.
        if(transmissionHeader == null)
        {
            try
            {
                var reader = new BinaryReader(channel.incomingStream);
                if(reader.PeekChar() == -1)
                {
                    Debug.LogWarningf(this, "Received data stream was empty! data={0}", data);
                }else
                {
                    transmissionHeader = SerializedData.Read(reader);
                }
            }catch(System.Exception e)
            {
                Debug.LogErrorf(this, "Failed to read data from stream - ignoring. Exception was: {0}\n------------\ndata:{1}", e, data);
            }

            // A TurnData header means a recorded move follows; the ReplayContext reads the rest
            // from the same stream.
            if(transmissionHeader is TurnData)
            {
                replayContext = new ReplayContext(this, channel.incomingStream);
            }
        }else if(transmissionHeader is TurnData)
        {
            // existing transmission
            replayContext.recordedTurn.AppendFromStream(channel.incomingStream);
        }
    }

    private void Flush()
    {
        // When nothing has been written to the outgoing stream, a heartbeat event is recorded
        // first so the send still carries data. This needs a live recordingContext.
        if(channel.outgoingStream.Position == 0)
            Record(new HeartbeatEventData(recordingContext));
        channel.Send(null);
    }

    private void CheckFlush()
    {
        // Only PvP flushes; a local recording stays in recordingContext.
        if(IsPvP && recordingContext.frame > lastFlushFrame + FLUSH_FRAMES_PERIOD)
        {
            Flush();
            lastFlushFrame = recordingContext.frame;
        }
    }

    /// <summary>
    /// Hooks the match and each wrestler so that recording starts on a fling, ends on turn
    /// completion, and captures collisions and health changes in between.
    /// </summary>
    private void SubcribeToRecordingEvents()
    {
        match = GetComponent<Match>();
        // A fling is recorded only in PvP or when the debug setting asks for every move. The
        // vector is stored before firing Record so StartRecording can write it.
        match.onFlingReady += (Wrestler w, Vector2 v) => { if(SingletonClass<DebugSettings>.instance.recordAllMoves || IsPvP) { lastFlingVector = v; _stateMachine.Fire(FSMTrigger.Record); } };
		match.onTurnComplete += ( Wrestler w ) => { 
			if( _stateMachine.State == FSMState.Recording ){ 
				// Setting each marker to -1 makes the next Sync record a wrestler's state whenever
				// its velocitySeq is not -1.
				match.EachWrestler( true, (Wrestler wr) => { wr.syncedVelocitySeq = -1; }); 
				_stateMachine.Fire( FSMTrigger.EndRecording ); 
			} 
		};
        match.EachWrestler(false, (Wrestler w) =>
            {
                w.onCollision += (Collision2D col) => { if(_stateMachine.State == FSMState.Recording) { Sync(w); } };
                // A health event carries the attack id, or an empty string when there is none. Its
                // position is the attack position, or the wrestler's own position when there is no
                // message.
                w.health.onHealthChanged += (wh, health, msg) => { if(_stateMachine.State == FSMState.Recording) { Record(new HealthEventData(recordingContext, wh.wrestler, msg == null || msg.attack == null ? "" : msg.attack.AttackId ?? "", msg == null ? wh.wrestler.position3 : msg.attackPos.Value)); } };
            });
        // When the match ends while we are not recording, a Goodbye transmission is sent; Probing
        // on the other side turns a Goodbye header into NoData.
        match.onComplete += () => {
            if(IsPvP && ! IsRecording)
            {
                new Goodbye().WriteToChannelAsTransmission(channel);
            }
        };
    }

    private void ConfigureStateMachine()
    {
        // The comparers compare the enums by value and hash each one to its underlying int.
        _stateMachine = new StateMachine<FSMState, FSMTrigger>(FSMState.Start,
            StateEqualityComparer.instance, TriggerEqualityComparer.instance);
        _stateMachine.OnTransitioned(transition => Debug.Logf(this, "/({0}): ReplayController transition.From={1}, transition.To={2}, using {3}",
            this, transition.Source, transition.Destination, transition.Trigger));

        ConfigureHandshake();

        ConfigureNonPvP();

        ConfigureRecording();

        ConfigurePlayback();
    }

    /// <summary>
    /// True when the channel's last transmission was sent by us.
    /// </summary>
    bool LastMessageFromUs { get { return channel.IsLastTransmissionFromUs(); } }
    /// <summary>
    /// An empty sender means nothing has been exchanged on this channel yet.
    /// </summary>
    bool NewStream { get { return string.IsNullOrEmpty(channel.GetFrom()); } } // first time called for a new ReplayController

    private void ConfigureHandshake()
    {
        // Local play goes straight to Idle; PvP waits for the channel first.
        _stateMachine.Configure(FSMState.Start)
            .PermitIf(FSMTrigger.Start, FSMState.Idle, () => !IsPvP)
            .PermitIf(FSMTrigger.Start, FSMState.WaitForChannel, () => IsPvP);

        // Polled each fixed step until the ready callback has set channelReady.
        _stateMachine.Configure(FSMState.WaitForChannel)
            .Permit(FSMTrigger.ChannelReady, FSMState.Probing)
            .OnUpdate(() => { if(channelReady) { _stateMachine.Fire(FSMTrigger.ChannelReady); } });

        _stateMachine.Configure(FSMState.Probing)
            .Permit(FSMTrigger.NoData, FSMState.OfferingHand)
            .Permit(FSMTrigger.ReceiveOffer, FSMState.ShakingHand)
            .Permit(FSMTrigger.OfferedOurHand, FSMState.WaitingForHandshake)
            .Permit(FSMTrigger.HandShaken, FSMState.AwaitLocalMove)
            // if it's our move next, skip over handshake because we don't need to negotiate bout setup
            .Permit(FSMTrigger.FoundTurn, FSMState.SetupBout)
            .Permit(FSMTrigger.StartRecordingMove, FSMState.StartRecording)
            .OnEntry(() =>
                {
                    // Probing chooses where to resume from what the channel already holds. The
                    // options are a pending session to accept, an empty channel, an offer or
                    // agreed handshake without a turn, or the header of the last transmission.
                    if(channel.ShouldAcceptSession())
                    {
                        _stateMachine.Fire(FSMTrigger.ReceiveOffer);
                    }else if(NewStream)
                    {
                        Debug.Logf(this, "({0}): No data. IsPvP={1}, NewStream={2}", this, IsPvP, NewStream);
                        _stateMachine.Fire(FSMTrigger.NoData);
                    }else
                    {
                        Debug.Logf(this, "/({0}): ReplayController LastMessageFromUs={1}, transmissionHeader={2}", this, LastMessageFromUs, transmissionHeader);
                        // No header means no turn has been exchanged yet, so the handshake fields
                        // decide the next state.
                        if(transmissionHeader == null)
                        {
                            Debug.Logf(this, "/({0}): No transmissionHeader", this);
                            if(handOfferedToUs == null)
                            {
                                _stateMachine.Fire(FSMTrigger.NoData);
                            }else if(handShake == null)
                            {
                                // received a handshake (before we were ready to negotiate bout setup)
                                _stateMachine.Fire(FSMTrigger.ReceiveOffer);
                            }else if(OurTurnNext)
                            {
                                // previous move was ours, so counter-offer has already been accepted as our opponent made a move off the back of it
                                _stateMachine.Fire(FSMTrigger.HandShaken);
                            }else
                            {
                                if(channel.IsInTransmission() && channel.IsLastTransmissionFromUs())
                                {
                                    // we have not been heard from in a while, pretend we sent our own handshake
                                    channel.EndTransmission();
                                }
                                // From here, WaitingForHandshake waits for the opponent's
                                // TurnData.
                                _stateMachine.Fire(FSMTrigger.OfferedOurHand);
                            }
                        }else if(LastMessageFromUs)
                        {
                            // Whichever side sent last, a Goodbye header leads to NoData. A
                            // TurnData header has its setting adopted and goes through SetupBout
                            // to replay that turn.
                            if(transmissionHeader is Goodbye)
                            {
                                _stateMachine.Fire(FSMTrigger.NoData);
                            }else if(transmissionHeader is TurnData)
                            {
                                TurnData td = transmissionHeader as TurnData;
                                boutSetting = td.setting;
                                _stateMachine.Fire(FSMTrigger.FoundTurn);
                            }
                        }else if(transmissionHeader is Goodbye)
                        {
                            _stateMachine.Fire(FSMTrigger.NoData);
                        }else if(transmissionHeader is TurnData)
                        {
                            TurnData td = transmissionHeader as TurnData;
                            boutSetting = td.setting;
                            _stateMachine.Fire(FSMTrigger.FoundTurn);
                        }
                    }
                });

        _stateMachine.Configure(FSMState.OfferingHand)
            .Permit(FSMTrigger.OfferedOurHand, FSMState.WaitingForHandshake)
            .OnEntry(() =>
                {
                    // send PlayerData as first write to opponent.
                    WriteHandshake(MakeCurrentPlayerData(), null);
                    // The handshake is written before NewSession, so it is the session's first
                    // write, which SessionData reads as a Handshake.
                    channel.NewSession(null);
                    Debug.Logf(this, "/({0}): ReplayController New session", this);
                    _stateMachine.Fire(FSMTrigger.OfferedOurHand);
                });

        _stateMachine.Configure(FSMState.WaitingForHandshake)
            .Permit(FSMTrigger.FoundTurn, FSMState.SetupBout)
            .OnEntry(() =>
                {
                    // Clears any earlier header so that only a transmission arriving after our
                    // offer moves us on.
                    transmissionHeader = null;
                })
            .OnUpdate(() =>
                {
                    if(transmissionHeader != null)
                    {
                        // A TurnData means the opponent has started sending a move, and its
                        // setting becomes ours.
                        if(transmissionHeader is TurnData)
                        {
                            TurnData td = transmissionHeader as TurnData;
                            boutSetting = td.setting;
                            _stateMachine.Fire(FSMTrigger.FoundTurn);
                        }else
                        {
                            Debug.LogErrorf(this, "({0}): Unexpected message header received from peer: {1}", this, transmissionHeader);
                        }
                    }
                });

        _stateMachine.Configure(FSMState.ShakingHand)
            .Permit(FSMTrigger.HandShaken, FSMState.AwaitLocalMove)
            .OnEntry(() =>
            {
                // update bout setting to include PlayerData from their handshake and our handshake
                Handshake ourHand = WriteHandshake(MakeCurrentPlayerData(), handOfferedToUs.setting.players[0]);
                // The accepted setting lists our player first and the offering player second;
                // OurTurnNext treats a local first player as our turn.
                boutSetting = ourHand.setting;
                // completing handshake...
                channel.AcceptSession(null);
                // ready for exchange of playback/recording events...
                _stateMachine.Fire(FSMTrigger.HandShaken);
        });

        _stateMachine.Configure(FSMState.SetupBout)
            .Permit(FSMTrigger.BoutSetupComplete, FSMState.StartPlayback)
            .OnEntry(() =>
                {
                    ReadyForBoutSetup(); // signal bout setup can proceed
                    // Bout setup gets 0.1 seconds before the received turn starts playing.
                    EventUtils.CallAfter(DELAY_AFTER_BOUT_SETUP, true, () => { _stateMachine.Fire(FSMTrigger.BoutSetupComplete); });
                });
    }

    /// <summary>
    /// Our side's player: the local user id plus the wrestlers of the selected tag team.
    /// </summary>
    private PlayerData MakeCurrentPlayerData()
    {
        PlayerData pd = new PlayerData(Brameren.Dataset.userUniqueId, MetaGame.player.selectedTagTeam.wrestlers);
        return pd;
    }

	private void ConfigureNonPvP(){
        // In local play, Idle announces that bout setup is ready, then waits for a debug Play or a
        // recorded fling.
        _stateMachine.Configure(FSMState.Idle)
            .Permit(FSMTrigger.Play, FSMState.StartPlayback)
            .Permit(FSMTrigger.Record, FSMState.StartRecording)
            .OnEntry(() => {
                ReadyForBoutSetup(); // signal bout setup can proceed
            });
	}

    private void ConfigureRecording()
    {
        // PvP state for our turn: it signals bout setup and waits for the local fling's Record
        // trigger.
        _stateMachine.Configure(FSMState.AwaitLocalMove)
            .Permit(FSMTrigger.Record, FSMState.StartRecording)
            .OnEntry(() => {
                ReadyForBoutSetup(); // signal bout setup can proceed
            });

        _stateMachine.Configure(FSMState.StartRecording)
            .Permit(FSMTrigger.StartRecordingMove, FSMState.Recording)
            .OnEntry(() =>
            {
                if(IsPvP)
                {
                    // The TurnData header must be the transmission's first write, because
                    // DataReceived on the receiving side treats the first item of each
                    // transmission as its header.
                    channel.BeginTransmission();
                    var turnData = new TurnData(boutSetting);
                    turnData.WriteToChannel(channel);
                }
                // Each move gets a fresh context. Its events open with a stream description, the
                // static state, every wrestler's state and then the fling.
                recordingContext = new RecordingContext();
                Record(new StreamDescriptionEventData(recordingContext));
                Record(new StaticStateEventData(recordingContext));
                match.EachWrestler(true, (Wrestler w) => { Record(new WrestlerStateEventData(recordingContext, w)); });
                Wrestler wr = Match.instance.activeWrestler;
                Record(new FlingEventData(recordingContext, wr, lastFlingVector, wr.usingCountdown));
                // Restarts the flush schedule for this move.
                lastFlushFrame = -1;
                _stateMachine.Fire(FSMTrigger.StartRecordingMove);
            })
            .OnExit(() => { CheckFlush(); });

        _stateMachine.Configure(FSMState.Recording)
            .Permit(FSMTrigger.EndRecording, FSMState.FinalizeRecording)
            .OnUpdate(() =>
            {
                // This runs from FixedUpdate after the wrestlers are synced, so each fixed step is
                // one recorded frame.
                recordingContext.NextFrame();
                CheckFlush();
            });

        // A local move, or one that ends the match, returns to Idle; otherwise PvP waits for the
        // opponent's turn.
        _stateMachine.Configure(FSMState.FinalizeRecording)
            .PermitIf(FSMTrigger.RecordingComplete, FSMState.Idle, () => !IsPvP || match.IsCompletingOrCompleted())
            .PermitIf(FSMTrigger.RecordingComplete, FSMState.WaitingForTurnData, () => IsPvP && ! match.IsCompletingOrCompleted())
            .OnEntry(() =>
            {
                // The move closes with an end marker and the same snapshots it opened with.
                Record(new EndMoveEventData(recordingContext));
                Record(new StaticStateEventData(recordingContext));
                match.EachWrestler(true, (Wrestler w) => { Record(new WrestlerStateEventData(recordingContext, w)); });
                if(IsPvP)
                {
                    // The final flush sends the closing events before the transmission ends.
                    Flush();
                    channel.EndTransmission();
                }
                _stateMachine.Fire(FSMTrigger.RecordingComplete);
            });
    }

    private void ConfigurePlayback()
    {
        _stateMachine.Configure(FSMState.WaitingForTurnData)
            .Permit(FSMTrigger.FoundTurn, FSMState.StartPlayback)
            .OnEntry(() =>
                {
                    // could be reached on resume after offline period, in which case we could be at a state→store→resume junction and it is not an error.
                    transmissionHeader = null;
                    if(debugAutoRemotePlayer)
                    {
                        _stateMachine.Fire(FSMTrigger.FoundTurn);
                    }
                })
            .OnUpdate(() =>
                {
                    // DataReceived sets this header when the opponent's transmission starts; for a
                    // TurnData header, it has already built the ReplayContext.
                    if(transmissionHeader != null)
                    {
                        if(transmissionHeader is TurnData)
                        {
                            _stateMachine.Fire(FSMTrigger.FoundTurn);
                        }else
                        {
                            Debug.LogErrorf(this, "({0}): Unexpected message header received from peer: {1}", this, transmissionHeader);
                        }
                    }
                });

        // play back any data we have received
        _stateMachine.Configure(FSMState.StartPlayback)
            .Permit(FSMTrigger.ArrowAnimationComplete, FSMState.Playback)
            .OnEntry(() =>
                {
                    ReadyForBoutSetup(); // signal bout setup can proceed
                    
                    if(debugAutoRemotePlayer)
                    {
                        match.activeWrestler.AutoFling();
                        match.activeWrestler.onFlingEndOneShot += () => { _stateMachine.Fire(FSMTrigger.ArrowAnimationComplete); };
                    }else
                    {
                        replayContext.ReplayNextFrame(); // should be frame≡0 so will set flingVector

                        // Replay physics ignores collisions on the default layer and lightens the
                        // active wrestler before the arrow is shown.
                        SetupPhysicsForReplay();
                        Arena.instance.speechBubbleController.CloseAllBubbles();
                        Wrestler wr = match.activeWrestler;
                        // The velocity set by the first replayed frame is saved, then every
                        // wrestler is stilled while the arrow animates.
                        Vector2 flingVel = wr.velocity;
                        match.EachWrestler(true, (Wrestler w) => { w.velocity = Vector2.zero; w.PrepareReplay(); });
                        // The arrow shows the recorded fling vector. When it finishes, the fling
                        // UI and active puck marker are cleared.
                        wr.AnimateArrow(replayContext.flingVector, () => {
                            wr.CancelFling(false);
                            wr.puck.showActive = false;
                            if(onFlingAnimationComplete != null)
                                onFlingAnimationComplete();

                            // On the first call, frame becomes 1, the saved velocity is put back,
                            // and false keeps the callback running. On the second call, frame
                            // becomes 2, ArrowAnimationComplete fires, and true stops it.
                            int frame = 0;
                            EventUtils.FixedCallUntil(() => { ++frame; if(frame == 1) { wr.velocity = flingVel; return false; } _stateMachine.Fire(FSMTrigger.ArrowAnimationComplete); return true; }); // reinstate velocity so we avoid any discrepancy due to simmed position, then wait a frame for it to settle
                        }, "PvPFling");
                    }
                });

        _stateMachine.Configure(FSMState.Playback)
            .Permit(FSMTrigger.Stall, FSMState.Stalled)
            .Permit(FSMTrigger.EndPlayback, FSMState.FinalizePlayback)
            .OnEntry(t =>
                {
                    // The fling is applied with the replayed vector so the move starts from the
                    // recorded input, not the local one. A resume from Stalled goes on with it.
                    if(t.Source != FSMState.Stalled)
                        match.activeWrestler.OnFlung(replayContext.flingVector, true);
                    if(onReplayStart != null)
                        onReplayStart();
                    if(debugAutoRemotePlayer)
                    {
                        _stateMachine.Fire(FSMTrigger.EndPlayback);
                    }
                })
            .OnUpdate(() => {
                // Each fixed step replays one frame until the move completes. If the received data
                // runs out first, playback stalls.
                if(replayContext.IsMoveComplete())
                {
                    _stateMachine.Fire(FSMTrigger.EndPlayback);
                }else
                {
                    if(replayContext.HaveMoreData)
                        replayContext.ReplayNextFrame();
                    else
                        _stateMachine.Fire(FSMTrigger.Stall);
                }
            });

        _stateMachine.Configure(FSMState.Stalled)
            .Permit(FSMTrigger.Resume, FSMState.Playback)
            .OnEntry(() =>
                {
                    // Freezing time keeps the simulation from running past the data received so
                    // far.
                    UnityEngine.Time.timeScale = 0;
                })
            .OnExit(() =>
                {
                    // Exit restores the standard time rate before playback resumes.
                    UnityEngine.Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;
                })
            .OnUpdate(() => { if(replayContext.HaveEnoughDataToContinue) _stateMachine.Fire(FSMTrigger.Resume); });

        // Local replays return to Idle; in PvP, the next state depends on whose turn follows the
        // replayed move.
        _stateMachine.Configure(FSMState.FinalizePlayback)
            .PermitIf(FSMTrigger.PlaybackComplete, FSMState.Idle, () => !IsPvP)
            .PermitIf(FSMTrigger.PlaybackComplete, FSMState.WaitingForTurnData, () => IsPvP && !OurTurnNext)
            .PermitIf(FSMTrigger.PlaybackComplete, FSMState.AwaitLocalMove, () => IsPvP && OurTurnNext)
            .OnEntry(() =>
                {
                    // Completion waits for the match to come to rest, and the trigger fires before
                    // physics is restored.
                    match.OnStasisReached(() => {
                        _stateMachine.Fire(FSMTrigger.PlaybackComplete);
                        RestorePhysics();
                        if(onReplayComplete != null)
                            onReplayComplete();
                    });
                });
    }

    void Update () {
        // Ctrl+Space is a debug path. It writes the current recorded turn from its first event
        // into memory, rewinds, rebuilds it as a ReplayContext and fires Play, which only Idle
        // permits.
        if(Input.GetKeyDown(KeyCode.Space))
        {
            if(Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl))
            {
                MemoryStream memory = new MemoryStream();
                recordingContext.recordedTurn.WriteToStream(memory, 0);
                Debug.Logf(this, "/({0}): ReplayController reconstructing recorded move from stream of {1} bytes ---------------", this, memory.Length);
                memory.Seek(0, SeekOrigin.Begin);
                replayContext = new ReplayContext(this, memory);
                Debug.Logf(this, "/({0}): ReplayController recorded move reconstructed ---------------", this);
                _stateMachine.Fire(FSMTrigger.Play);
            }
        }
        // At timeScale 0, Unity stops calling FixedUpdate, so the Stalled state must be polled
        // from Update to be able to resume.
        if(_stateMachine.State == FSMState.Stalled)
        {
            _stateMachine.Update();
        }
    }

    void FixedUpdate ()
    {
        // While recording, every wrestler is synced before the machine update advances the frame.
        if(_stateMachine.State == FSMState.Recording)
        {
            match.EachWrestler(true,
                (Wrestler w) => { Sync(w); });
        }

        _stateMachine.Update();
    }

    /// <summary>
    /// Records a wrestler's state only when its velocity sequence has moved since the last sync,
    /// and its drag mass only when flagged dirty, then marks both as synced. With velocitySeq 5 and
    /// syncedVelocitySeq 4, one state event is written and the marker becomes 5; a second call in
    /// the same step writes nothing.
    /// </summary>
    private void Sync(Wrestler w)
    {
        if(w.syncedVelocitySeq != w.velocitySeq)
        {
            Record(new WrestlerStateEventData(recordingContext, w));
            w.syncedVelocitySeq = w.velocitySeq;
        }
        if(w.dirtyDragMass)
        {
            Record(new DragMassChangedEventData(recordingContext, w));
            w.dirtyDragMass = false;
        }
    }

    private void SetupPhysicsForReplay()
    {
        // Collisions between the default layer and the default, arena, thrown and pickup layers
        // are switched off for the replay; RestorePhysics switches them back on.
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerDefault);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerArena);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerThrown);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerPickups);
        activeWrestler = match.activeWrestler;
        // The wrestler's own mass, not its current one (a recorded first frame may have reduced it).
        // With mass 2 and a factor of 0.5 the replay uses 1, and 2 is restored afterwards.
        startMass = activeWrestler.NormalMass;
        activeWrestler.rigidbody.mass *= SingletonClass<DebugSettings>.instance.massReductionFactor;
    }

    private void RestorePhysics()
    {
        // Undoes SetupPhysicsForReplay and resets the time scale to the standard rate.
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerDefault, false);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerArena, false);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerThrown, false);
        Physics2D.IgnoreLayerCollision(LayerUtils.LayerDefault, LayerUtils.LayerPickups, false);
        activeWrestler.rigidbody.mass = startMass;
        UnityEngine.Time.timeScale = SingletonClass<DebugSettings>.instance.standardTimeRate;
    }

    // some events can be sent immediately, e.g. WrestlerStateEvent, HealthEvent, DragMassChanged
    public void Record(RecordedTurn.EventData eventData)
    {
        // Needs a recordingContext, which is created when StartRecording is entered.
        RecordedTurn turn = recordingContext.recordedTurn;
        turn.AppendEvent(eventData);
        if(IsPvP)
        {
            // In PvP, only the newest event is written, so each event goes to the outgoing stream
            // once, as it is recorded. After a fourth event, for example, index 3 is written, and
            // the next flush sends it.
            turn.WriteToStream(channel.outgoingStream, turn.events.Count - 1);
        }
    }

    public void IfRecording(System.Func<RecordingContext, RecordedTurn.EventData> eventMaker)
    {
        // The maker is only called while recording, so callers can pass one without checking
        // state.
        if(IsRecording)
        {
            Record(eventMaker(recordingContext));
        }
    }

    /// <summary>
    /// Value equality for states, hashing each state to its underlying int.
    /// </summary>
    class StateEqualityComparer : IEqualityComparer<FSMState>
    {
        public static readonly StateEqualityComparer instance = new StateEqualityComparer();

        public bool Equals(FSMState x, FSMState y)
        {
            return x == y;
        }

        public int GetHashCode(FSMState obj)
        {
            return (int) obj;
        }
    }

    /// <summary>
    /// Value equality for triggers, hashing each trigger to its underlying int.
    /// </summary>
    class TriggerEqualityComparer : IEqualityComparer<FSMTrigger>
    {
        public static readonly TriggerEqualityComparer instance = new TriggerEqualityComparer();

        public bool Equals(FSMTrigger x, FSMTrigger y)
        {
            return x == y;
        }

        public int GetHashCode(FSMTrigger obj)
        {
            return (int) obj;
        }
    }
}
