using UnityEngine;

/// <summary>
/// Tiers that wrestlers can be part of.
/// </summary>
public enum WrestlerTier {
	/// <summary>
	/// Declared from lowest to highest, so comparing the numeric values orders the tiers.
	/// </summary>
	Rookie, Jobber, Pro, Superstar, Legend
}
