/*
 * Provides shared turn order for games masters. It holds the match and its teams, leaves round
 * rules and team setup to subclasses, and offers two endless iterators that yield the next
 * wrestler to move. One walks every team in full before repeating. The other takes one living
 * wrestler per team in turn, using a cursor per team. Neither iterator ends, so null is yielded as
 * a signal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class GamesMasterBase : IGamesMaster
{
    protected List<Team> _teams;
    protected Match _match;

    public List<Team> Teams { get { return _teams; } }

    public abstract MetaGame.Round.ResultType GetRoundCompletionState();
    public abstract void SetupTeams();
    public abstract Wrestler GetWrestlerForNextMove(bool passTime);
    public abstract void Continue(Action onComplete);
    public abstract bool HaveNextRound();

    public GamesMasterBase(Match match)
    {
        _match = match;
        _teams = new List<Team>();
    }

    public IEnumerator<Wrestler> AlternatingWholeTeamIterator()
    {
        int round = SingletonComponent<BoutProgress>.instance.roundNumber;
        while (true)
        {
            bool allDead = true;
            for (int t = 0; t < _teams.Count; t++)
            {
                Team team = _teams[t];
                round = SingletonComponent<BoutProgress>.instance.roundNumber;
                for (int w = 0; w < team.GetWrestlerCount(false); w++)
                {
                    var wrestler = team.GetWrestler(w, false);
                    // The round is re-read per team, so this trips only if the round changes while
                    // a team is being walked; the remaining wrestlers of that team are then
                    // skipped from the first AI one onward.
                    if (round != SingletonComponent<BoutProgress>.instance.roundNumber && wrestler.isAI)
                        break; // Started a new round in the middle of play - reskip all the AI.

                    if (!wrestler.dead)
                    {
                        // With debugSkipAITurns set, AI wrestlers are neither yielded nor counted
                        // as alive.
                        if (!_match.debugSkipAITurns || !wrestler.isAI)
                        {
                            allDead = false;
                            yield return wrestler;
                        }
                    }
                }
            }
            // Null marks a full pass that yielded nobody, e.g. everyone dead, or only AI left
            // while AI turns are skipped.
            if (allDead)
                yield return null;
        }
    }

    public IEnumerator<Wrestler> AlternatingWrestlersIterator()
    {
        // One cursor per team, sized to the team count when iteration begins.
        int[] _currentIndex = new int[_teams.Count];

        while (true)
        {
            for (int t = 0; t < _teams.Count; t++)
            {
                Team team = _teams[t];
                Wrestler w = null;
                int deathCount = 0;
                while (w == null || w.dead)
                {
                    // The cursor advances past every wrestler tried and wraps by modulo; e.g. with
                    // 3 wrestlers and cursor 4, index 1 is tried.
                    w = team.GetWrestler(_currentIndex[t]++ % team.GetWrestlerCount(false), false);
                    if (!w.dead)
                    {
                        yield return w;
                        break;
                    }

                    // After as many dead wrestlers as the team has, null is yielded for that
                    // team's turn.
                    if (++deathCount == team.GetWrestlerCount(false))
                    {
                        // Everyone on this team is dead.
                        yield return null;
                        break;
                    }
                }
            }
        }
    }
}
