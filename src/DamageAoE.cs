/*
 * Applies damage to every target within radius of the attacker, staggered over time. PerformAttack
 * plays the shockwave, the attack audio and the camera shake at once. It then schedules one
 * delayed hit per target that EachTargetInRange finds, spaced spaceDelay apart, and records the
 * ability's usage in the current round's statistics.
 */
using System;
using UnityEngine;

public class DamageAoE : InstantAttack {
	public float radius;
	public float spaceDelay = 0.2f;
	public AudioSequence impactAudioSequence;
	public AudioSequence attackAudioSequence;
	public AudioSequence attackSuccessfulAudioSequence;
	public CameraShaker cameraShaker;
	public ParticleSystem aoeParticle;
	public ParticleSystem aoeResponseParticle;
	public float impulseStrength;

	public void EachTargetInRange(Wrestler attacker, Action<Wrestler> action){
		attacker.EachTargetInRange(attacker.position, radius, action);
	}
	public override void PerformAttack(Wrestler attacker, Wrestler.DamageType damageType, Ability.Context abilityContext){

		SpawnShockwave (attacker.position3);
		attackAudioSequence.Play(attacker);
		cameraShaker.Shake (attacker.velocity);

		int hitNum = 0;
		EachTargetInRange (attacker, (w) => {
			if (SingletonComponent<Simulation>.Exists){
				SingletonComponent<Simulation>.instance.currentRound.tagHits++;
            }
			// The nth target found is hit after spaceDelay × n seconds, so with the default 0.2
			// the first lands at 0.2 s and the third at 0.6 s. hitNum is incremented here during
			// enumeration, not when the hit lands.
			EventUtils.CallAfter(spaceDelay * ++hitNum, false, ()=>{
				// The target is checked again when the delayed call fires, since it may have died
				// or become unattackable during the wait.
				if (w != null && attacker.CanAttack(w) && !w.dead) {
					var message = WrestlerHealth.DamageMessage.GetFromPool();
					message.Initialise(this, attacker, damageType, 0, impactAudioSequence, true, false, abilityContext);

					SpawnResponse(w.position3);
					// The push points from the attacker's position at the moment the delayed hit
					// fires.
					w.AddForce(impulseStrength * (w.position - attacker.position).normalized, ForceMode2D.Force);

					attacker.Hurt(w, message, 1f);
					// The pooled message goes back to the pool once Hurt returns.
					message.ReturnToPool();
				}
			});
		});

		if (Simulation.Exists) {
			if (attacker.isAI) {
				Simulation.instance.currentRound.abilityAiUsages[abilityContext.ability.def.index]++;
			} else {
				Simulation.instance.currentRound.abilityPlayerUsages[abilityContext.ability.def.index]++;
			}
		}

        // hitNum here counts the targets found in range, because none of the delayed hits has run
        // yet.
        if (hitNum > 0) {
            attackSuccessfulAudioSequence.Play(attacker);
        }
	}

	public void SpawnShockwave(Vector3 position) {
		var aoeCache = ParticleCache.CacheForPrefab(aoeParticle, 4);
		aoeCache.Spawn(position, Quaternion.identity);
	}

	public void SpawnResponse(Vector3 position) {
		var aoeCache = ParticleCache.CacheForPrefab(aoeResponseParticle, 4);
		aoeCache.Spawn(position, Quaternion.identity);
	}
}
