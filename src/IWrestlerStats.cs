/*
 * Read-only wrestler stats, with hp also exposed without boosts.
 */
using UnityEngine;

public interface IWrestlerStats {
	int hp { get; }
	int hpUnboosted { get; }
	int attack { get; }
	float constitution { get; }
	int chargeTime { get; }
	int weight { get; }
	int speed { get; }
	float size { get; }
	float countDownMult { get; }
}
