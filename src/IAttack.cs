/*
 * Base attack contract: an id, a boss flag, and particles picked by damage fraction.
 */
using UnityEngine;

public interface IAttack {
	string AttackId { get; }
	bool IsUsableByBoss { get; }
	ParticleSystem GetParticles(float damageFraction);
	ParticleSystem[] GetAllParticles();
}
