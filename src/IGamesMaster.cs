/*
 * Match flow contract over teams, choice of the next mover, continuing rounds and round results.
 */
using System;
using System.Collections.Generic;
using static MetaGame;

public interface IGamesMaster {
	List<Team> Teams { get; }
	void SetupTeams();
	Wrestler GetWrestlerForNextMove(bool passTime);
	void Continue(Action onComplete);
	bool HaveNextRound();
	Round.ResultType GetRoundCompletionState();
}
