/*
 * Boots the game, drives bouts by running frames and sending screen drags, and checks their
 * outcomes: health after a hit, rewards and the end-of-round screen, the continue, quitting, the
 * next round, hot-seat results, turn order, damage scaling and fling physics. Every bout-playing
 * test enters through PlayFirstBout or PlayBout, both ending in EnterTheRing, which waits until
 * the player can fling. FlingUntil then plays the player's turns until a condition holds.
 * LoseTheRound and WinTheRound knock out a whole team mid-fling with Die. The nested Master only
 * carries teams, so GamesMasterBase's turn iterators can be read without a running match.
 */
using System;
using System.Collections.Generic;
using Play;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The arena (SPArena2D) booted from the start screen against the server stand-in: bouts played by flings.
public class ArenaTests
{
	// ------------------------------------------------------------------ helpers

	/// <summary>The start screen's play button: the first bout (tutorial bout 1, the squad against Sly at half health).</summary>
	static void PlayFirstBout()
	{
		// No tutorial gate is cleared here, so the play button leads into the first tutorial bout.
		UnityEngine.Object.FindObjectOfType<StartScreen>().OnPlay();
		EnterTheRing();
	}

	/// <summary>A bout as the squad selection starts it (the tutorial bouts are done first).</summary>
	static void PlayBout(int match, int bout)
	{
		// All three tutorial gates are cleared, and the clear is awaited at the next step, before
		// a chosen bout is started.
		foreach (var gate in new[] { TutorialGate.Bout1Played, TutorialGate.Bout2Played, TutorialGate.Bout3Played })
			MetaGame.tutorial.ClearGate(gate);
		Assert.True(Game.RunUntil(() => MetaGame.tutorial.IsGateCleared(TutorialGate.Bout3Played), 10));
		// Match and bout are counted from 1 here but from 0 by BoutDef.Find: PlayBout(1, 6) looks
		// up (0, 5).
		MetaGame.meta.StartBout(BoutDef.Find(match - 1, bout - 1), MetaGame.player.selectedTagTeam, false, null, null);
		EnterTheRing();
	}

	static void EnterTheRing()
	{
		// Two waits: the match object existing, then frames until a player wrestler may be flung.
		Assert.True(Game.RunUntil(() => Match.instance != null, 10), "round begin is answered and the arena loads");
		Assert.True(Fast(() => PlayerToFling() != null), "the arena waits for the player's first fling");
	}

	/// <summary>The player's wrestler whose fling the arena waits for, once the turn banner is gone; else null.</summary>
	static Wrestler PlayerToFling()
	{
		Match m = Match.instance;
		// The `m &&` test yields null while there is no match yet. A wrestler is returned only
		// when flinging is allowed and the player-turn stinger is hidden.
		return m && m.canFling && !m.stingers.playerTurnStinger.gameObject.activeSelf ? m.activeWrestler : null;
	}

	/// <summary>Frames as fast as they run (the arena needs no server until the bout ends); true once done.</summary>
	static bool Fast(Func<bool> done, float seconds = 120)
	{
		// Runs at most seconds / Game.dt frames and stops early once done. done is asked once more
		// after the loop, so a condition met on the last frame still counts.
		for (int i = 0; i < seconds / Game.dt && !done(); i++)
			EngineHost.Frame(Game.dt);
		return done();
	}

	/// <summary>A finger drag on the drag surface that flings w at full strength towards a point (slingshot: the drag points away).</summary>
	static void Fling(Wrestler w, Vector2 towards, float length = 300)
	{
		Bounds area = Arena.instance.GetPlayArea();
		// The aim points at the target in world units. The drag is its negation, scaled per axis
		// from play-area size to screen pixels. With aim (0, -300), a play area 600 tall and a
		// screen 1200 high, the drag is (0, 600). Centred on the screen, it runs from (cx, cy -
		// 300) to (cx, cy + 300).
		Vector2 aim = (towards - w.position).normalized * length;
		Vector2 drag = new Vector2(-aim.x * Screen.width / area.size.x, -aim.y * Screen.height / area.size.y);
		Vector2 centre = new Vector2(Screen.width, Screen.height) / 2;
		PointerInput.Drag(centre - drag / 2, centre + drag / 2);
	}

	/// <summary>Each player turn flings at the nearest living opponent, until done.</summary>
	static void FlingUntil(Func<bool> done, int maxFlings = 60)
	{
		// Each pass waits for the condition or a player turn, and flings only if the condition
		// still fails. After maxFlings passes, the final Fast must still see the condition within
		// its default 120 seconds.
		for (int i = 0; i < maxFlings && !done(); i++)
		{
			Assert.True(Fast(() => done() || PlayerToFling() != null), "a player turn comes");
			if (!done())
				Fling(PlayerToFling(), AutomatedAttack.FindClosestTarget(PlayerToFling()).position);
		}
		Assert.True(Fast(done), "decided");
	}

	/// <summary>The squad flings; during the opponent's fling it is knocked out (the health panel's debug Die).</summary>
	static void LoseTheRound()
	{
		Match m = Match.instance;
		// Waits for an AI wrestler to be active and already flung, so the squad's knockout lands
		// during the opponent's fling.
		FlingUntil(() => m.activeWrestler.isAI && m.activeWrestler.flung);
		m.GetTeam(1).EachWrestler(true, w => w.health.Die());
		Assert.True(Fast(() => m.continueDialog.activeSelf), "the continue is offered");
	}

	/// <summary>During a player's fling the opponents are knocked out (the health panel's debug Die).</summary>
	static void WinTheRound()
	{
		Match m = Match.instance;
		// The mirror of LoseTheRound: the knockout lands during a player's fling. Callers check
		// what follows.
		FlingUntil(() => !m.activeWrestler.isAI && m.activeWrestler.flung);
		m.GetTeam(2).EachWrestler(true, w => w.health.Die());
	}

	static bool EndOfRoundScreen()
	{
		// The end-of-round screen is recognised only by a GameObject of this name; the map is
		// recognised likewise by Canvas(tabmap).
		return GameObject.Find("Canvas(tabeor)") != null;
	}

	// ------------------------------------------------------------------ jobs

	[Fact]
	public void AFlingThatHitsTheOpponentLowersItsHealth()
	{
		using (new Booted())
		{
			PlayFirstBout();
			// In the first bout the opponents' slot 0 is Sly.
			Wrestler w = PlayerToFling(), sly = Match.instance.GetTeam(2).GetWrestler(0);
			int before = sly.health.hitPoints;
			Fling(w, sly.position);
			Assert.True(w.flung);
			Assert.True(Fast(() => Match.instance.activeWrestler != w));
			// A player attacker's bump takes exactly its attack, with no AI scaling.
			Assert.Equal(before - w.attack, sly.health.hitPoints);
		}
	}

	[Fact]
	public void AWonBoutIsReportedAndTheEndOfRoundScreenShowsTheRewardsThenTheMap()
	{
		using (new Booted())
		{
			PlayFirstBout();
			var koBy = new List<Wrestler>();
			// Every fans event records its wrestler, and koBy[0], the first, is taken as the
			// knocker.
			Match.instance.onFansAcquired += (w, fans, reason, multiplier) => koBy.Add(w);
			FlingUntil(() => Match.instance.IsCompletingOrCompleted());
			Assert.True(Game.RunUntil(EndOfRoundScreen, 20), "the end-of-round screen");
			Assert.Equal(MetaGame.Round.ResultType.Win, MetaGame.round.result);

			// the knock-out's fans (the first of a turn) and the MVP's, reported for the knocker's squad slot
			// (data/constants.csv: fans per knockout 10,20,30; mvp fans 5)
			const int firstKnockoutFans = 10, mvpFans = 5;
			BoutDef bout = MetaGame.round.bout;
			Assert.Equal(bout.cashReward, MetaGame.round.earnedCash);
			Assert.Equal(bout.xpReward, MetaGame.round.earnedPlayerXp);
			// The knocker's squad slot picks its panel in the end-of-round sequence.
			var slot = Array.IndexOf(MetaGame.round.tagTeam.wrestlers, koBy[0].card);
			Assert.Equal(koBy[0].card, MetaGame.round.mvp);
			// The knocker's result holds 10 + 5 = 15 fans, and every other result holds 0.
			foreach (var r in MetaGame.round.wrestlerResults)
				Assert.Equal(r.card == koBy[0].card ? firstKnockoutFans + mvpFans : 0, r.fans);
			var eor = UnityEngine.Object.FindObjectOfType<EorSequence>();
			Assert.True(Game.RunUntil(() => eor.eorWrestlers[slot].mvp.gameObject.activeSelf, 10), "the MVP is shown");
			// The shown count adds the bout's fans reward: a reward of 20 would read "FANS +35".
			Assert.Equal("FANS +" + (firstKnockoutFans + mvpFans + bout.fansReward), eor.eorWrestlers[slot].fans.counter.text);
			Assert.Equal("CASH +" + bout.cashReward, eor.cash.counter.text);
			eor.OnTap();
			eor.OnTap();
			Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tabmap)") != null, 10), "back to the map");
		}
	}

	[Fact]
	public void ALostRoundOffersTheContinueAndAComebackBringsTheSquadBack()
	{
		using (new Booted())
		{
			PlayFirstBout();
			LoseTheRound();
			Assert.True(Match.instance.IsAwaitingContinue());
			Match.instance.continueDialog.GetComponent<ContinueGameDialog>().OnAccept();
			Assert.True(Game.RunUntil(() => PlayerToFling() != null, 10), "the squad comes back and plays on");
			Assert.False(Match.instance.GetTeam(1).AnyDead);
			Assert.Equal(1, MetaGame.round.continues);
			Assert.Equal(0, MetaGame.player.freeContinues);
		}
	}

	[Fact]
	public void ADeclinedContinueLosesTheBoutWithItsKnockoutsAndTheConsolationPrize()
	{
		using (new Booted())
		{
			PlayBout(1, 6);
			LoseTheRound();
			// Escape while the continue is offered declines it, and the bout then ends lost.
			EngineHost.PressKey(KeyCode.Escape);
			Assert.True(Game.RunUntil(EndOfRoundScreen, 20), "the bout is lost");
			Assert.Equal(MetaGame.Round.ResultType.Lose, MetaGame.round.result);
			Assert.Equal(3, MetaGame.round.knockedOutWrestlers.Count);
			foreach (var card in MetaGame.round.tagTeam.wrestlers)
				Assert.True(card.knockedOut);
			BoutDef bout = MetaGame.round.bout;
			// The consolation is a quarter, truncated: a cash reward of 150 pays 37.
			Assert.Equal((int)(bout.cashReward * 0.25f), MetaGame.round.earnedCash);
			Assert.Equal((int)(bout.xpReward * 0.25f), MetaGame.round.earnedPlayerXp);
			Assert.Equal("LOSE!!", UnityEngine.Object.FindObjectOfType<EorSequence>().resultHeader.text);
		}
	}

	[Fact]
	public void QuittingFromThePauseMenuKnocksOutTheSquadAndGoesBackToTheMap()
	{
		using (new Booted())
		{
			PlayBout(1, 6);
			EngineHost.PressKey(KeyCode.Escape);
			// Fast's result is not asserted: at most one second is given for the pause, which is
			// then checked through timeScale.
			Fast(() => PauseMenu.Pause, 1);
			Assert.Equal(0f, Time.timeScale);
			Match.instance.pauseMenu.ShowQuitDialog();
			Match.instance.pauseMenu.quitDialog.OnAccept();
			Assert.True(Game.RunUntil(() => GameObject.Find("Canvas(tabmap)") != null, 20), "back to the map");
			Assert.Equal(MetaGame.Round.ResultType.Quit, MetaGame.round.result);
			Assert.Equal(0, MetaGame.round.earnedCash);
			foreach (var card in MetaGame.round.tagTeam.wrestlers)
				Assert.True(card.knockedOut);
		}
	}

	[Fact]
	public void AWonRoundLeadsToTheNextRoundAgainstTheNextOpponents()
	{
		using (new Booted())
		{
			PlayBout(1, 5);
			Team first = Match.instance.GetTeam(2);
			Wrestler brick = Match.instance.GetTeam(1).GetWrestler(0);
			WinTheRound();
			// roundNumber counts from 0, so 1 is the second round, which the tray shows as "2/2".
			Assert.True(Fast(() => SingletonComponent<BoutProgress>.instance.roundNumber == 1 && PlayerToFling() != null), "round 2 begins");
			Assert.False(Match.instance.IsCompletingOrCompleted());
			Assert.Equal("2/2", UnityEngine.Object.FindObjectOfType<Tray>().currentRoundText.text);
			Assert.Equal(new[] { "11_The Warden", "9_Sly" }, Names(Match.instance.GetTeam(2)));
			Assert.Equal(brick, Match.instance.GetTeam(1).GetWrestler(0));
			// The squad's placement is checked to within one unit of each wrestler's leap
			// destination.
			Assert.True((brick.position3 - brick.leapDestination).magnitude < 1, "the squad leapt back to its places");
		}
	}

	[Fact]
	public void QuittingAnOnlineBoutStillWaitingForTheOpponentGoesBackToTheMetagame()
	{
		using (new Booted())
		{
			UnityEngine.Object.FindObjectOfType<StartScreen>().OnOpenDevTools();
			Assert.True(Game.RunUntil(() => Commands.Find("DebugMenu") != null, 5));
			Game.Run(1);
			var menu = Commands.Find("DebugMenu").GetComponent<DebugMenu>();
			menu.matchNum.text = "1";
			menu.boutNum.text = "11";
			menu.pvpUserId.text = "100099";
			menu.OnPvpChallenge();
			Assert.True(Game.RunUntil(() => Match.instance != null, 20), "the ring waits for the opponent");
			Match.instance.Quit();
			Assert.True(Game.RunUntil(() => Match.instance == null && GameObject.Find("Canvas(tabmap)") != null, 20), "back to the map");
			Assert.Equal(MetaGame.Round.ResultType.Quit, MetaGame.round.result);
		}
	}

	[Fact]
	public void AHotSeatBoutIsLostForTheFirstSeatWhenItsTeamIsKnockedOut()
	{
		using (new Booted())
		{
			PlayBout(1, 11);
			Match m = Match.instance;
			// In a hot-seat bout both sides fling by player input, so any flung active wrestler
			// ends the loop.
			FlingUntil(() => m.activeWrestler.flung);
			m.GetTeam(1).EachWrestler(true, w => w.health.Die());
			Assert.True(Game.RunUntil(() => MetaGame.round.result != MetaGame.Round.ResultType.InProgress, 30), "the bout ends");
			// Team 1 knocked out yields PvPRemotePlayerWin: the first seat loses.
			Assert.Equal(MetaGame.Round.ResultType.PvPRemotePlayerWin, MetaGame.round.result);
		}
	}

	static string[] Names(Team team)
	{
		var names = new List<string>();
		team.EachWrestler(false, w => names.Add(w.name));
		return names.ToArray();
	}

	// ------------------------------------------------------------------ rules

	class Master : GamesMasterBase
	{
		/// <summary>
		/// Only the teams given here are used. Every abstract override throws, so a call into any
		/// of them from the iterators would fail the test.
		/// </summary>
		public Master(Match match, params Team[] teams) : base(match) { _teams.AddRange(teams); }
		public override MetaGame.Round.ResultType GetRoundCompletionState() { throw new NotSupportedException(); }
		public override void SetupTeams() { throw new NotSupportedException(); }
		public override Wrestler GetWrestlerForNextMove(bool passTime) { throw new NotSupportedException(); }
		public override void Continue(Action onComplete) { throw new NotSupportedException(); }
		public override bool HaveNextRound() { throw new NotSupportedException(); }
	}

	static List<string> Take(IEnumerator<Wrestler> turns, int n)
	{
		var names = new List<string>();
		// Takes at most n turns and stops early if the iterator ends. A null or destroyed Current
		// is recorded as null.
		for (int i = 0; i < n && turns.MoveNext(); i++)
			names.Add(turns.Current ? turns.Current.name : null);
		return names;
	}

	[Fact]
	public void TurnsFollowTheGamesMastersOrderPassingOverTheKnockedOut()
	{
		using (new Booted())
		{
			PlayFirstBout();
			Match m = Match.instance;
			Team squad = m.GetTeam(1), opponents = m.GetTeam(2);
			var order = new List<string>();
			m.onActiveWrestlerChanged += (w, old) => order.Add(w.name);
			// Squad slot 1 is knocked out before any fling, so both orders pass over it. The
			// handler was added after the first turn began, so the record starts with the second
			// active wrestler.
			squad.GetWrestler(1).health.Die();
			for (int i = 0; i < 4; i++)
			{
				Assert.True(Fast(() => PlayerToFling() != null));
				// Only the direction matters here; the default length gives a full-strength fling.
				// The next wait is for the following turn's wrestler to be unflung.
				Fling(PlayerToFling(), PlayerToFling().position + -Vector2.up);
				Assert.True(Fast(() => !m.activeWrestler.flung));
			}
			Assert.True(Fast(() => PlayerToFling() != null));
			// single player: the whole squad, then the opponents
			Assert.Equal(new List<string> { "3_Echo", "9_Sly", "1_Brick", "3_Echo", "9_Sly", "1_Brick" }, order);

			// PvP: the sides take turns, each side's wrestlers in turn; a side with nobody left gives no one
			var master = new Master(m, squad, opponents);
			// Sides alternate and each side advances through its own wrestlers: Brick, Sly, Echo,
			// Sly, Brick. Dead slot 1 is skipped, and the lone opponent repeats.
			Assert.Equal(new List<string> { "1_Brick", "9_Sly", "3_Echo", "9_Sly", "1_Brick" }, Take(master.AlternatingWrestlersIterator(), 5));
			opponents.GetWrestler(0).health.Die();
			// With its only wrestler dead, the opponents' side yields null on its turns rather
			// than being skipped.
			Assert.Equal(new List<string> { "1_Brick", null, "3_Echo", null }, Take(master.AlternatingWrestlersIterator(), 4));
			squad.EachWrestler(true, w => w.health.Die());
			// With both sides knocked out, the whole-team iterator yields null on each turn.
			Assert.Equal(new List<string> { null, null }, Take(master.AlternatingWholeTeamIterator(), 2));
		}
	}

	[Fact]
	public void DamageIsTheAttackScaledForAnAIAttackerAndForAnAreaAttack()
	{
		using (new Booted())
		{
			PlayFirstBout();
			Wrestler brick = Match.instance.GetTeam(1).GetWrestler(0), sly = Match.instance.GetTeam(2).GetWrestler(0);
			Func<Wrestler, Wrestler, bool, int> hit = (attacker, target, aoe) =>
			{
				int before = target.health.hitPoints;
				// Hurt is called directly, with a multiplier of 1 and the area flag. The damage is
				// read back as the hit-point difference.
				WrestlerHealth.DamageMessage.Hurt(attacker.bumpAttack, attacker, target, 1f, Wrestler.DamageType.Bump, 0, null, aoe, true, null);
				return before - target.health.hitPoints;
			};
			// data/constants.csv: damage ai multiplier 0.6, damage aoe multiplier 0.75, hp ai multiplier 1.6
			Assert.Equal(brick.attack, hit(brick, sly, false));
			// Worked example with an attack of 40: area 30, AI 24, AI area 18. Each value is
			// truncated by the int cast.
			Assert.Equal((int)(brick.attack * 0.75f), hit(brick, sly, true));
			Assert.Equal((int)(sly.attack * 0.6f), hit(sly, brick, false));
			Assert.Equal((int)(sly.attack * 0.6f * 0.75f), hit(sly, brick, true));
			// the AI's hit points, halved by the round's spec (9/2)
			Assert.Equal((int)((int)(sly.def.hp * 1.6f + 0.5f) / 2), sly.health.HPMax);
		}
	}

	[Fact]
	public void AFullDragFlingsAtTopSpeedForTheWrestlersEnergyAndAShortOneIsNoFling()
	{
		using (new Booted())
		{
			PlayFirstBout();
			Wrestler w = PlayerToFling();
			var bump = (StandardBumpAttack)w.bumpAttack;
			float mass = w.mass;
			// A drag half the wrestler's radius long is too short to fling.
			Fling(w, w.position + -Vector2.up, w.radius / 2);
			Assert.False(w.flung);

			Fling(w, w.position + -Vector2.up);
			Assert.True(w.flung);
			// speed 40 * 0.15 * 100 (data/wrestlers.csv, DebugSettings.initialSpeed); no drag and a quarter of the mass
			Assert.Equal(w.speed * 0.15f * 100, w.velocity.magnitude, 2);
			// The flight must be within about 8 degrees of straight down (cosine above 0.99).
			Assert.True(Vector2.Dot(w.velocity.normalized, -Vector2.up) > 0.99f);
			Assert.Equal(0f, w.rigidbody.drag);
			// The mass stays quartered during the fling and is compared to two decimal places.
			Assert.Equal(mass * 0.25f, w.mass, 2);
			// for constitution 1 * 0.6 seconds (data/constants.csv: constitution multiplier), then drag and mass come back
			float start = Time.time;
			Assert.True(Fast(() => w.rigidbody.drag != 0, 5));
			// The drag returns after constitution × 0.6 seconds, within two fixed steps.
			// Constitution 1 allows 0.6 s to 0.6 s plus 2 × fixedDeltaTime.
			Assert.InRange(Time.time - start, w.constitution * 0.6f, w.constitution * 0.6f + 2 * Time.fixedDeltaTime);
			Assert.Equal(mass, w.mass, 2);
		}
	}
}
