/*
 * Marks pickups, saying whether each is removed between rounds.
 */
using UnityEngine;

public interface IPickup {
	bool DestroyBetweenRounds { get; }
}
