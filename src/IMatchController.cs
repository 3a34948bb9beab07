/*
 * Match queries: the opposing team, wrestler iteration, round state and fling status.
 */
using UnityEngine;

public interface IMatchController {
	Team GetOtherTeam(int team);
	void EachWrestler(bool onlyLiving, System.Action<Wrestler> action);
	
	bool roundOver { get; }
	Wrestler activeWrestler { get; }

	bool canFling { get; }
	void SkipGosUntil(Wrestler w);
}
