/*
 * Base for attack components: exposes an id and picks one particle effect from a graded array
 * according to the size of a damage fraction.
 */
using UnityEngine;

public abstract class AttackBase : MonoBehaviour, IAttack {
    public string attackId;
    public ParticleSystem[] gradatedParticles;
	public float gradatedParticlesMaxDamageFraction = 0.5f,
		gradatedParticlesMinDamageFraction = 0.1f;
    public string AttackId { get { return attackId; } }

    public virtual bool IsUsableByBoss { get { return false; } }
    public ParticleSystem GetParticles(float damageFraction)
    {
        if (gradatedParticles == null || gradatedParticles.Length == 0) return null;
		// The span from min to max fraction is split into equal bands, one per effect: min 0.1,
		// max 0.5 and 4 effects give bands of 0.1, so 0.35 maps to index 2, and values outside the
		// span clamp to the first or last effect.
		var denom = (gradatedParticlesMaxDamageFraction - gradatedParticlesMinDamageFraction) / gradatedParticles.Length;
		var idx = Mathf.Clamp((int)((damageFraction - gradatedParticlesMinDamageFraction) / denom), 0, gradatedParticles.Length - 1);
        return gradatedParticles[idx];
    }

    public ParticleSystem[] GetAllParticles()
    {
        return gradatedParticles;
    }
}
