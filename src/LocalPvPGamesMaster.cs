/*
 * Runs a local two-player match. SetupTeams starts the next bout round, builds both player teams
 * and starts the one-per-team alternating iterator, so it must run before GetWrestlerForNextMove.
 * Each move normally advances to the next wrestler, but a move that passes time may instead give
 * the current wrestler a bonus turn based on its card's consumable. The round ends when either
 * team is all dead.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalPvPGamesMaster : GamesMasterBase
{
    /// <summary>
    /// Created by SetupTeams; its Current is the wrestler that moved last.
    /// </summary>
    IEnumerator<Wrestler> _wrestlerEnumerator;

    public Team Player1Team { get; private set; }
    public Team Player2Team { get; private set; }

    public LocalPvPGamesMaster(Match match)
        : base(match)
    {
    }

    public override void SetupTeams()
    {
        BoutProgress bout = SingletonComponent<BoutProgress>.instance;

        bout.StartNextRound();
        _match.SetupScenario(SingletonComponent<BoutProgress>.instance.roundDef.scenario);

        Player1Team = bout.SetupPlayerWrestlers(_match, 1, "1p");
        bout.playerTeam = Player2Team;
        Player2Team = bout.SetupPlayerWrestlers(_match, 2, "2p");
        bout.opposingTeam = Player2Team;
        bout.playerTeam = Player1Team;

        _teams.Clear();
        _teams.Add(Player1Team);
        _teams.Add(Player2Team);

        _wrestlerEnumerator = AlternatingWrestlersIterator();
    }

    public override Wrestler GetWrestlerForNextMove(bool passTime)
    {
        Wrestler w = _wrestlerEnumerator.Current;

        // Roll for Bonus Attack
        if (passTime && w != null && !w.hadBonusAttack && w.card != null
            && w.card.consumable != null && UnityEngine.Random.Range(0, 100) < (int)(w.card.consumable.extraAttackChance * 100f))
        {
            // The same wrestler moves again instead of advancing. The chance is a fraction scaled
            // to percent, e.g. 0.25 gives 25, so rolls 0 to 24 out of 0 to 99 succeed;
            // hadBonusAttack blocks two bonus moves in a row.
            w.hadBonusAttack = true;
            Debug.Log("Bonus Attack!");
        }
        else
        {
            if (w != null)
            {
                w.hadBonusAttack = false;
            }
            // The iterator loops forever, so a false result is only logged.
            if (!_wrestlerEnumerator.MoveNext()) { Debug.LogErrorf("({0}): Expected eternal iteration...", this); }            
            w = _wrestlerEnumerator.Current;
        }

        // Pickups are added for the wrestler about to move only while the round is still in
        // progress.
        if (passTime && _match.onAddMiniRoundPickups != null && GetRoundCompletionState() == MetaGame.Round.ResultType.InProgress)
        {
            _match.onAddMiniRoundPickups(w);
        }
        return w;
    }

    public override void Continue(System.Action onComplete)
    {
    }

    public override bool HaveNextRound()
    {
        // True only when the bout's round number is -1.
        return SingletonComponent<BoutProgress>.instance.roundNumber == -1;
    }

    public override MetaGame.Round.ResultType GetRoundCompletionState()
    {
        // A wiped-out player 1 team is reported as a remote-player win, and a wiped-out player 2
        // team as a local-player win.
        if (Player1Team.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player2 wins!", this);
            return MetaGame.Round.ResultType.PvPRemotePlayerWin;
        }

        if (Player2Team.AllDead)
        {
            Debug.Logf("({0}): Game Over! Player1 wins!", this);
            return MetaGame.Round.ResultType.PvPLocalPlayerWin;
        }
        return MetaGame.Round.ResultType.InProgress;
    }
}
