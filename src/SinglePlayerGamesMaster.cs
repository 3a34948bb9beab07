/*
 * Runs single-player rounds against an AI team. On a win, the constructor's handler records the
 * player's health fraction and current cash and gold into the simulation's current round, when a
 * Simulation exists. SetupTeams starts the next round. On rounds after the first it heals and
 * revives player wrestlers, then it sets up both teams and counts the remaining enemies.
 * GetWrestlerForNextMove hands out the next wrestler, with a bonus-move chance, and raises pickup
 * events. Continue revives dead player wrestlers and calls onComplete after they have all
 * reentered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SinglePlayerGamesMaster : GamesMasterBase
{
	public Team PlayerTeam { get; private set; }
    public Team AITeam { get; private set; }

	public const int PLAYER_TEAM_NUM = 1;
	public const int AI_TEAM_NUM = 2;

	public SinglePlayerGamesMaster(Match match) : base(match)
	{
		match.onWin += () =>
		{
            if (SingletonComponent<Simulation>.Exists)
            {
                SingletonComponent<Simulation>.instance.currentRound.healthRemainingFraction = (float)PlayerTeam.HitPoints / (float)PlayerTeam.MaxHitPoints;
                SingletonComponent<Simulation>.instance.currentRound.startingCash = MetaGame.player.cash;
                SingletonComponent<Simulation>.instance.currentRound.startingGold = MetaGame.player.gold;
            }
		};
	}

	public override void SetupTeams()
	{
		BoutProgress boutProgress = SingletonComponent<BoutProgress>.instance;

		boutProgress.StartNextRound();

		if (boutProgress.roundNumber != 0)
		{
			// PlayerTeam still holds the previous round's team here. Each wrestler heals HPMax ×
			// roundHealthRecovery, truncated: 120 × 0.25 gives 30.
			PlayerTeam.EachWrestler(true, (w) => 
			{
				// do a healing pass
				w.health.ApplyHeal((int)(w.health.HPMax * MetaGame.meta.roundHealthRecovery));
				w.MakeNotDead();
			});
		}

		_match.SetupScenario(SingletonComponent<BoutProgress>.instance.roundDef.scenario);

		boutProgress.SetupPlayerWrestlers(_match, PLAYER_TEAM_NUM, "player");
		boutProgress.SetupAIWrestlers(_match, AI_TEAM_NUM);

		_teams.Clear();
		_teams.Add(PlayerTeam = boutProgress.playerTeam);
		_teams.Add(AITeam = boutProgress.opposingTeam);

		// Track enemies left
		MetaGame.round.remainingEnemies = AITeam.GetWrestlerCount(true);
		AITeam.EachWrestler(true, (w) => 
		{
			// setup the enemy left count
			w.health.onDeath += () => 
			{
				MetaGame.round.remainingEnemies--;
			};
		});

		// The iterator is built only in round 0; later rounds keep using the existing one.
		if (boutProgress.roundNumber == 0)
		{
			_wrestlerEnumerator = AlternatingWholeTeamIterator();
		}
	}

    private System.Collections.Generic.IEnumerator<Wrestler> _wrestlerEnumerator;

	public override Wrestler GetWrestlerForNextMove(bool passTime)
	{
        Wrestler wrestler = _wrestlerEnumerator.Current;

        // extraAttackChance 0.1 becomes 10, passing for 10 of the 100 integers Range(0, 100) can
        // return. hadBonusAttack prevents consecutive bonus moves.
        if (passTime && wrestler != null && wrestler.card != null && !wrestler.hadBonusAttack 
              && wrestler.card.consumable != null 
              && UnityEngine.Random.Range(0, 100) < (int)(wrestler.card.consumable.extraAttackChance*100))
        {
            wrestler.hadBonusAttack = true;
            Debug.Log("Bonus Attack!");
        }
        else
        {
            if (wrestler != null)
            {
                wrestler.hadBonusAttack = false;
            }

            if (!_wrestlerEnumerator.MoveNext())
            {
                Debug.LogErrorf("({0}): Expected eternal iteration...", this);
            }

            wrestler = _wrestlerEnumerator.Current;
        }

        // Pickup events need a current active wrestler and a round still in progress.
        if (passTime && wrestler != null && _match.activeWrestler != null  && GetRoundCompletionState() == MetaGame.Round.ResultType.InProgress)
        {
            // Mini-round pickups fire only when the turn passes from an AI wrestler to a player
            // wrestler.
            bool switchingToAI = !wrestler.isAI && _match.activeWrestler.isAI;

            if (switchingToAI && _match.onAddMiniRoundPickups != null)
            {
                _match.onAddMiniRoundPickups(wrestler);
            }   

            // Per-turn pickups fire every time a player wrestler is chosen.
            if (!wrestler.isAI && _match.onAddWrestlerTurnPickups != null)
            {
                _match.onAddWrestlerTurnPickups(wrestler);
            }
        }
        
        return wrestler;
	}

	/// <summary>
	/// Called when an event triggered during movement is complete and the game is continuing.
	/// </summary>
	/// <param name="onComplete">An action to complete the event.</param>
	public override void Continue(System.Action onComplete)
	{
		// Starts at 1 as a guard, removed after the loop. A reentry that completes synchronously
		// therefore can't reach zero early. With no dead wrestlers the count drops from 1 to 0 and
		// onComplete runs at once.
		int numStillToReenter = 1;
        PlayerTeam.EachWrestler(false, (w) => 
		{
			if (w.dead)
			{
				w.gameObject.SetActive(true);

				// do a healing pass
				w.health.ApplyHeal(1000000000);
				w.ClearGoesToSkip();
				w.puck.ShowHealthBar(true);

                // A disposed-of wrestler is first moved to a random offscreen point, so it
                // reenters from there.
                if (w.puck.disposedOf)
                {
                    w.SetPosition(Arena.instance.RandomOffscreenPoint());
                    w.puck.CheckVisualElements();
                }

				numStillToReenter++;

				w.ReenterRing(() => 
				{
					numStillToReenter--;

					if (numStillToReenter == 0)
					{
		            	onComplete();
					}
				});
			}
        });

		numStillToReenter--;

		if (numStillToReenter == 0)
		{
            onComplete();
		}
	}

	/// <summary>
	/// Are there any remaining rounds?
	/// </summary>
	/// <returns>true if there is another round of play or false if its the end of the bout</returns>
	public override bool HaveNextRound()
	{
		// False only at the last round index; with 3 rounds, roundNumber 2 returns false.
		return !(SingletonComponent<BoutProgress>.instance.roundNumber == SingletonComponent<BoutProgress>.instance.boutDef.rounds.Count - 1);
	}

    public override MetaGame.Round.ResultType GetRoundCompletionState()
    {
        // The player is checked first, so if both teams are dead the result is a loss.
        if (PlayerTeam.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player loses!", this);
            return MetaGame.Round.ResultType.Lose;
        }

        if (AITeam.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player wins!", this);
            return MetaGame.Round.ResultType.Win;
        }

        return MetaGame.Round.ResultType.InProgress;
    }
}
