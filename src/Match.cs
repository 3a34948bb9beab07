using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a bout in the arena: sets up each round through the games master, hands out turns, waits
/// for every fling to come to rest, ends rounds (with continues after a loss) and reports the bout
/// to the metagame.
/// </summary>
public class Match : MonoBehaviour, IMatchController
{
	public static Match instance;

	public Stingers stingers;
	public ToolTips toolTips;
	public PauseMenu pauseMenu;
	public GameObject continueDialog;
	public GameObject unconfiguredWrestlerPrefab;
	public AudioSequence boutEndWin;
	public PointToPointAnimation enterAnimation;
	public PointToPointAnimation leapAnimation;
	public float jumpDelay = 0.5f;
	public float jumpInterval = 0.3f;
	public bool debugSkipAITurns;

	public Action<Wrestler, Wrestler> onActiveWrestlerChanged;
	public Action onSetupComplete;
	public Action onWin;
	public Action onComplete;
	public Action<Wrestler, int, string, float> onFansAcquired;
	public Action<Wrestler> onTurnComplete;
	public Action<Wrestler> onFlingEnd;
	public Action<Wrestler> onAddMiniRoundPickups;
	public Action<Wrestler> onAddWrestlerTurnPickups;
	public Action<Wrestler> onPickupsAddedForWrestlerTurn;
	public Action<Wrestler, Vector2, bool> onFlingStart;
	public Action<Wrestler, Vector2> onFlingReady;

	/// <summary>
	/// Squared speed above which a wrestler still counts as moving.
	/// </summary>
	const float MOVING_SQR_SPEED = 2500f;
	const float SKIPPED_GO_TIME = 1f;

	public ReplayController replayController { get; private set; }
	public IGamesMaster gamesMaster { get; private set; }
	public Wrestler activeWrestler { get; private set; }
	public bool roundOver { get; private set; }

	MetaGame.Round.ResultType result = MetaGame.Round.ResultType.InProgress;
	bool completing;
	bool complete;
	bool turnInProgress;
	int stasisPreventers;
	readonly List<Wrestler> automatedAttackers = new List<Wrestler>();
	readonly List<Action> stasisCallbacks = new List<Action>();
	readonly List<WrestlerResult> wrestlerResults = new List<WrestlerResult>();
	int knockOutsThisTurn;
	ScenarioChain scenario;

	class WrestlerResult : MetaGame.Round.IWrestlerResult
	{
		public WrestlerCard card { get; set; }
		public int fans { get; set; }
		public ConsumableDef consumable { get; set; }
		public int damage;
	}

	public bool canFling
	{
		get { return activeWrestler && activeWrestler.isActive && !roundOver && !activeWrestler.flung && !activeWrestler.isAI && !activeWrestler.isRemote; }
	}

	public bool isPlayerFlingInProgress
	{
		get { return turnInProgress && activeWrestler && activeWrestler.flung && !activeWrestler.isAI; }
	}

	void Awake()
	{
		instance = this;
		replayController = GetComponent<ReplayController>();
		onFlingStart += OnFlingStart;
	}

	void Start()
	{
		replayController.OnReadyForBoutSetup(SetupBout);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	#region queries

	public Team GetTeam(int team)
	{
		if (gamesMaster == null || gamesMaster.Teams == null)
		{
			return null;
		}
		return gamesMaster.Teams.Find(t => t && t.team == team);
	}

	public Team GetOtherTeam(int team)
	{
		if (gamesMaster == null)
		{
			return null;
		}
		return gamesMaster.Teams.Find(t => t && t.team != team);
	}

	public Team GetTeamForUid(string uid)
	{
		return gamesMaster.Teams.Find(t => t.uid == uid);
	}

	public void EachWrestler(bool onlyLiving, Action<Wrestler> action)
	{
		if (gamesMaster == null)
		{
			return;
		}
		for (int i = 0; i < gamesMaster.Teams.Count; ++i)
		{
			if (gamesMaster.Teams[i])
			{
				gamesMaster.Teams[i].EachWrestler(onlyLiving, action);
			}
		}
	}

	public bool IsAwaitingContinue()
	{
		return result == MetaGame.Round.ResultType.AwaitContinue;
	}

	public bool IsComplete()
	{
		return complete;
	}

	public bool IsCompletingOrCompleted()
	{
		return completing || complete;
	}

	public bool CanPause()
	{
		return !IsCompletingOrCompleted() && !IsAwaitingContinue();
	}

	#endregion

	#region bout and round set-up

	void SetupBout()
	{
		if (replayController.IsPvP)
		{
			gamesMaster = new PvPGamesMaster(this);
		}
		else if (SingletonComponent<BoutProgress>.instance.boutDef.type == BoutType.PvP)
		{
			gamesMaster = new LocalPvPGamesMaster(this);
		}
		else
		{
			gamesMaster = new SinglePlayerGamesMaster(this);
		}
		replayController.PrepareBout();
		Arena.instance.ConfigureForBoutType(SingletonComponent<BoutProgress>.instance.boutDef);
		StartRound();
	}

	void StartRound()
	{
		roundOver = false;
		result = MetaGame.Round.ResultType.InProgress;
		BoutProgress progress = SingletonComponent<BoutProgress>.instance;

		gamesMaster.SetupTeams();
		EachWrestler(false, (Wrestler w) => {
			if (w.card != null && !w.isRemote && !wrestlerResults.Exists(r => r.card == w.card))
			{
				wrestlerResults.Add(new WrestlerResult { card = w.card });
				w.health.onDeath += () => OnPlayerWrestlerDied(w);
			}
		});
		// The other player's move is here already (PvP, also when resuming): the wrestlers take their
		// places at once and that move, played back, is the first turn.
		if (replayController.IsPvP && replayController.HaveTurnData)
		{
			EachWrestler(true, (Wrestler w) => { w.SetPosition(w.leapDestination); w.SetLayer(LayerUtils.LayerDefault); });
			progress.SetupGimmicks(this);
			if (onSetupComplete != null)
			{
				onSetupComplete();
			}
			return;
		}

		bool bossRound = progress.IsBossRound;
		List<Team> teams = gamesMaster.Teams;
		int landed = 0;
		Action onLanded = () => {
			if (++landed < teams.Count)
			{
				return;
			}
			// Gimmicks go in once everyone stands on their marker: a tie joins the wrestlers it finds there.
			progress.SetupGimmicks(this);
			if (bossRound)
			{
				stingers.HideBossStinger();
			}
			stingers.ShowRoundIntroStinger(progress.roundNumber, () => WhenScenarioReady(() => {
				if (onSetupComplete != null)
				{
					onSetupComplete();
				}
				NextTurn();
			}));
		};
		if (bossRound)
		{
			stingers.ShowBossStinger();
		}
		// Wrestlers waiting outside the ring (every team in the first round) come in over the ropes
		// first; the others leap straight to their places.
		for (int i = 0; i < teams.Count; ++i)
		{
			bool fromOutside = progress.roundNumber == 0 || teams[i].GetWrestler(0).IsOutOfRing;
			teams[i].LeapToLeapDestinations(jumpDelay, jumpInterval, fromOutside ? enterAnimation : null, leapAnimation, true, true, onLanded);
		}
	}

	/// <summary>
	/// Puts up the round's scenario prefab (Resources), replacing the last one; an empty name means
	/// none.
	/// </summary>
	public void SetupScenario(string scenarioName)
	{
		if (scenario)
		{
			Destroy(scenario.gameObject);
			scenario = null;
		}
		if (string.IsNullOrEmpty(scenarioName))
		{
			return;
		}
		GameObject prefab = Resources.Load<GameObject>(scenarioName);
		if (prefab == null)
		{
			Debug.LogErrorf(this, "({0}): Scenario not found: {1}", this, scenarioName);
			return;
		}
		scenario = GameObjectUtils.InstantiateGetComponent<ScenarioChain>(prefab, Arena.instance.transform);
	}

	void WhenScenarioReady(Action action)
	{
		if (scenario && scenario.enabled)
		{
			scenario.readyForMatchStart += action;
		}
		else
		{
			action();
		}
	}

	#endregion

	#region turns

	void SetActiveWrestler(Wrestler w)
	{
		Wrestler old = activeWrestler;
		if (old)
		{
			old.Select(false);
		}
		activeWrestler = w;
		if (w)
		{
			w.Select(true);
		}
		if (onActiveWrestlerChanged != null)
		{
			onActiveWrestlerChanged(w, old);
		}
	}

	void NextTurn()
	{
		// (a received move that started playing while the round was still being set up is the turn)
		if (roundOver || replayController.IsReplaying)
		{
			return;
		}
		Wrestler old = activeWrestler;
		Wrestler next = gamesMaster.GetWrestlerForNextMove(true);
		if (next == null)
		{
			CheckRoundCompletion();
			return;
		}
		Arena.instance.damageCount.Reset();
		Arena.instance.hitCount.Reset();
		knockOutsThisTurn = 0;
		SetActiveWrestler(next);

		if (next.MustSkipGo())
		{
			next.SkipGo();
			EventUtils.CallAfter(SKIPPED_GO_TIME, false, NextTurn);
			return;
		}

		turnInProgress = true;
		bool sideChanged = old == null || old.team != next.team;
		if (sideChanged && !next.isRemote)
		{
			if (next.isAI)
			{
				stingers.ShowAITurnStinger(BeginMove);
			}
			else
			{
				stingers.ShowPlayerTurnStinger(BeginMove);
			}
		}
		else
		{
			BeginMove();
		}
	}

	/// <summary>
	/// AI wrestlers (and the player's under autoplay) fling themselves; a local player drags, and a
	/// remote player's move arrives through the replay controller.
	/// </summary>
	void BeginMove()
	{
		Wrestler w = activeWrestler;
		if (roundOver || !w || w.isRemote)
		{
			return;
		}
		if (w.isAI || SingletonClass<DebugSettings>.instance.autoPlay)
		{
			w.AutoFling();
		}
	}

	/// <summary>
	/// Skips turns (replay sync) until the given wrestler is active.
	/// </summary>
	public void SkipGosUntil(Wrestler w)
	{
		int guard = 100;
		while (activeWrestler != w && guard-- > 0)
		{
			Wrestler next = gamesMaster.GetWrestlerForNextMove(false);
			if (next == null)
			{
				return;
			}
			SetActiveWrestler(next);
		}
	}

	void OnFlingStart(Wrestler w, Vector2 flingVector, bool isRemoteEcho)
	{
		if (w != activeWrestler)
		{
			return;
		}
		if (w.isAI)
		{
			MetaGame.round.aiFlings++;
		}
		else
		{
			MetaGame.round.playerFlings++;
		}
		if (Simulation.Exists)
		{
			if (!w.isAI)
			{
				Simulation.instance.currentRound.numNormalPlayerFlings++;
			}
			else if (w.usingCountdown)
			{
				Simulation.instance.currentRound.numSpecialAiAttacks++;
			}
			else
			{
				Simulation.instance.currentRound.numNormalAiFlings++;
			}
		}
		OnStasisReached(() => PostFling(w));
	}

	/// <summary>
	/// After the fling: chairs landed on attack, turnbuckle climbers dive, then the turn is over.
	/// </summary>
	void PostFling(Wrestler w)
	{
		var postFlings = new List<CallOnPostFling>(FindObjectsOfType<CallOnPostFling>());
		var corners = new List<CornerBumper>(Arena.instance.GetCorners());
		Action step = null;
		step = () => {
			if (postFlings.Count > 0)
			{
				CallOnPostFling p = postFlings[0];
				postFlings.RemoveAt(0);
				if (p && p.onPostFling != null)
				{
					p.onPostFling(() => OnStasisReached(step));
					return;
				}
				step();
			}
			else if (corners.Count > 0)
			{
				CornerBumper c = corners[0];
				corners.RemoveAt(0);
				c.ReleaseOccupant(() => OnStasisReached(step));
			}
			else
			{
				EndTurn(w);
			}
		};
		step();
	}

	void EndTurn(Wrestler w)
	{
		turnInProgress = false;
		if (onTurnComplete != null)
		{
			onTurnComplete(w);
		}
		// A replayed move (the other player's, or the debug replay) hands out the next turn once its
		// playback is over, so the replay controller still sees the mover active when it finishes.
		if (replayController.IsReplaying)
		{
			Action next = null;
			next = () => { replayController.onReplayComplete -= next; CheckRoundCompletion(); };
			replayController.onReplayComplete += next;
			return;
		}
		CheckRoundCompletion();
	}

	void CheckRoundCompletion()
	{
		if (roundOver)
		{
			return;
		}
		MetaGame.Round.ResultType state = gamesMaster.GetRoundCompletionState();
		switch (state)
		{
		case MetaGame.Round.ResultType.InProgress:
			NextTurn();
			break;
		case MetaGame.Round.ResultType.Lose:
			AwaitContinue();
			break;
		default:
			TriggerRoundEndSequence(state, false);
			break;
		}
	}

	#endregion

	#region stasis and automated attacks

	public void PreventStasis()
	{
		stasisPreventers++;
	}

	public void AllowStasis()
	{
		stasisPreventers--;
	}

	public void RegisterAutomatedAttackStart(Wrestler w)
	{
		automatedAttackers.Add(w);
	}

	public void RegisterAutomatedAttackEnd(Wrestler w)
	{
		automatedAttackers.Remove(w);
	}

	/// <summary>
	/// Calls back once no attack runs, nothing holds stasis off and nobody is moving.
	/// </summary>
	public void OnStasisReached(Action action)
	{
		stasisCallbacks.Add(action);
	}

	bool InStasis()
	{
		if (stasisPreventers > 0 || automatedAttackers.Count > 0)
		{
			return false;
		}
		bool moving = false;
		EachWrestler(true, (Wrestler w) => {
			if (w.moveInProgress || w.velocity.sqrMagnitude > MOVING_SQR_SPEED)
			{
				moving = true;
			}
		});
		return !moving;
	}

	void FixedUpdate()
	{
		if (stasisCallbacks.Count > 0 && InStasis())
		{
			var callbacks = stasisCallbacks.ToArray();
			stasisCallbacks.Clear();
			for (int i = 0; i < callbacks.Length; ++i)
			{
				callbacks[i]();
			}
		}
	}

	#endregion

	#region knock-outs and fans

	void OnPlayerWrestlerDied(Wrestler w)
	{
		if (!MetaGame.round.knockedOutWrestlers.Contains(w.card))
		{
			MetaGame.round.knockedOutWrestlers.Add(w.card);
		}
		if (Simulation.Exists)
		{
			Simulation.instance.currentRound.knockedOutWrestlers++;
		}
	}

	/// <summary>
	/// A knock-out by the player's wrestler wins fans: more for each further knock-out in the same
	/// turn, times the wrestler's fan multiplier.
	/// </summary>
	internal void OnKnockOut(Wrestler by)
	{
		WrestlerResult r = by.card == null ? null : wrestlerResults.Find(x => x.card == by.card);
		if (r == null)
		{
			return;
		}
		List<int> fansPerKnockout = MetaGame.meta.fansPerKnockout;
		int fans = fansPerKnockout[Mathf.Min(knockOutsThisTurn, fansPerKnockout.Count - 1)];
		knockOutsThisTurn++;
		AcquireFans(r, by, fans, "knockout");
	}

	void AcquireFans(WrestlerResult r, Wrestler w, int fans, string reason)
	{
		float multiplier = r.card.fansMultiplier;
		r.fans += Mathf.RoundToInt(fans * multiplier);
		if (onFansAcquired != null && w)
		{
			onFansAcquired(w, fans, reason, multiplier);
		}
	}

	#endregion

	#region round and bout end

	void AwaitContinue()
	{
		result = MetaGame.Round.ResultType.AwaitContinue;
		if (Simulation.Exists)
		{
			Simulation.instance.HandlePlayerDied(this);
		}
		else
		{
			continueDialog.SetActive(true);
		}
	}

	public void OnContinue()
	{
		result = MetaGame.Round.ResultType.InProgress;
		MetaGame.round.continues++;
		gamesMaster.Continue(NextTurn);
	}

	public void OnDismissContinue()
	{
		continueDialog.SetActive(false);
		EndRound(MetaGame.Round.ResultType.Lose, true);
	}

	public void Quit()
	{
		EachWrestler(false, (Wrestler w) => {
			if (w.card != null && !w.isRemote && !MetaGame.round.knockedOutWrestlers.Contains(w.card))
			{
				MetaGame.round.knockedOutWrestlers.Add(w.card);
			}
		});
		roundOver = true;
		FinishBout(MetaGame.Round.ResultType.Quit);
	}

	/// <summary>
	/// Ends the round at once (debug); endBout ends the whole bout with it.
	/// </summary>
	public void EndRound(MetaGame.Round.ResultType result, bool endBout)
	{
		if (activeWrestler)
		{
			activeWrestler.CancelAttack();
		}
		stasisCallbacks.Clear();
		turnInProgress = false;
		TriggerRoundEndSequence(result, endBout);
	}

	/// <summary>
	/// A won round leads to the next one if there is one; otherwise (or with endBout) the bout ends.
	/// </summary>
	public void TriggerRoundEndSequence(MetaGame.Round.ResultType result, bool endBout)
	{
		if (completing)
		{
			return;
		}
		roundOver = true;
		this.result = result;
		if (activeWrestler)
		{
			activeWrestler.Select(false);
		}
		bool won = result == MetaGame.Round.ResultType.Win || result == MetaGame.Round.ResultType.PvPLocalPlayerWin;
		if (won && onWin != null)
		{
			onWin();
		}
		if (Simulation.Exists)
		{
			Simulation.instance.currentRound.win = MetaGame.Round.ResultType.Win == result ? 1 : 0;
			Simulation.instance.currentRound.knockedOutWrestlersAtEnd = GetTeam(1).GetWrestlerCount(false) - GetTeam(1).GetWrestlerCount(true);
			Simulation.instance.SendMessage("ReportLastRecordedRound");
		}
		Arena.BoutTypeConfiguration config = Arena.instance.GetBoutTypeConfiguration(SingletonComponent<BoutProgress>.instance.boutDef.type);
		if (won && !endBout && gamesMaster.HaveNextRound())
		{
			if (config.interRoundCelebration)
			{
				Arena.instance.StartFireworks(config.interRoundCelebration);
			}
			if (config.interRoundCelebrationAudio)
			{
				config.interRoundCelebrationAudio.Play();
			}
			StartRound();
			return;
		}

		completing = true;
		if (won)
		{
			if (config.endOfBoutCelebration)
			{
				Arena.instance.StartFireworks(config.endOfBoutCelebration);
			}
			if (boutEndWin)
			{
				boutEndWin.Play();
			}
		}
		stingers.ShowResultStinger(result, () => {
			if (won && SingletonComponent<BoutProgress>.instance.boutDef.type == BoutType.Boss)
			{
				stingers.ShowChampionshipStinger(() => FinishBout(result));
			}
			else
			{
				FinishBout(result);
			}
		});
	}

	/// <summary>
	/// Reports the bout (the MVP is the player's wrestler that dealt most damage, if any did, and wins
	/// the MVP fans) and goes back to the metagame.
	/// </summary>
	void FinishBout(MetaGame.Round.ResultType result)
	{
		completing = true;
		WrestlerCard mvp = null;
		WrestlerResult best = null;
		EachWrestler(false, (Wrestler w) => {
			WrestlerResult r = w.card == null ? null : wrestlerResults.Find(x => x.card == w.card);
			if (r != null)
			{
				r.damage = w.damageInflictedOnOthers;
				if (!w.isRemote && r.damage > (best == null ? 0 : best.damage))
				{
					best = r;
				}
			}
		});
		if (best != null && result != MetaGame.Round.ResultType.Quit)
		{
			mvp = best.card;
			AcquireFans(best, null, MetaGame.meta.mvpFans, "mvp");
		}

		// A bout quit before its teams were set up (PvP, waiting for the opponent) has no teams to take down.
		if (gamesMaster != null)
		{
			SingletonComponent<BoutProgress>.instance.BoutComplete();
		}
		complete = true;
		if (onComplete != null)
		{
			onComplete();
		}
		MetaGame.meta.OnBoutFinished(result, mvp, wrestlerResults.ConvertAll(r => (MetaGame.Round.IWrestlerResult)r), (error, res, changes) => {
			if (MetaGame.round.earnedBelt != null)
			{
				stingers.ShowBeltStinger(MetaGame.round.earnedBelt, MetaGame.meta.ReopenMetaGame);
			}
			else
			{
				MetaGame.meta.ReopenMetaGame();
			}
		});
	}

	#endregion
}
