/*
 * Estimates travel distance for a fling; this interface does not extend IBumpAttack.
 */
using UnityEngine;

public interface IRegularBumpAttack {
	float EstimateTravelDistance(Wrestler attacker, Vector2 flingVector);
}
