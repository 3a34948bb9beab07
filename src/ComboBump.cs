/*
 * Grows the active, flung holder and multiplies its in-progress bump damage each time it bumps an
 * enemy, counting up to maxEffectiveBumps per fling. Growth stops after maxSizeIncreases bumps.
 * numBumps resets on every fling, and when a fling ends with at least one bump the holder tweens
 * back to NormalSize. An idle particle is spawned when the holder's turn starts and recycled on
 * fling, on destroy, or when another wrestler becomes active.
 */
using UnityEngine;

public class ComboBump : Ability {
	public class ComboBumpContext : DerivedContext<ComboBump> {
		private int numBumps;
		
		public ParticleSystem idleParticle;
		
		public ComboBumpContext(ComboBump ability, Wrestler abilityHolder) : base(ability,abilityHolder) {
			// Each new fling starts a fresh combo and removes the idle particle.
			abilityHolder.onFling += (w, v, isRemoteEcho) => {
				numBumps = 0;
				if (idleParticle) {
					derivedAbility._idleParticleCache.Recycle(idleParticle);
					idleParticle = null;
				}
			};
			abilityHolder.onDestroy += w => {
				if (idleParticle) {
					derivedAbility._idleParticleCache.Recycle(idleParticle);
					idleParticle = null;
				}
			};
			Match.instance.onActiveWrestlerChanged += (newActive,oldActive) => {
				// Recycles the idle particle once another wrestler takes the turn; the holder
				// keeps it when it becomes active again.
				if (idleParticle && newActive != abilityHolder) {
					derivedAbility._idleParticleCache.Recycle(idleParticle);
					idleParticle = null;
				}
			};
			abilityHolder.onFlingEnd += w => {
				// The holder shrinks only if it grew or scored during this fling; the shrink
				// particle is spawned only when its prefab, and so its cache, exists.
				if (numBumps > 0) {
					if (derivedAbility.shrinkParticlePrefab) {
						derivedAbility._shrinkParticleCache.Spawn(abilityHolder.position3,Quaternion.identity);
					}
					abilityHolder.TweenSizeTo (abilityHolder.NormalSize, derivedAbility.animateShrinkTime, null);
				}
			};
		}
		
		public override bool EligibleForBump () {
			// The int count is compared with the float maxEffectiveBumps, so with 5 the sixth
			// enemy bump of a fling is refused.
			bool eligible = abilityHolder.isActive && abilityHolder.flung && (numBumps < derivedAbility.maxEffectiveBumps);
			return eligible;
		}
		
		public override void TriggerBumpEffect(Wrestler other) {
			
			if (other != abilityHolder && other.team != abilityHolder.team) {
				numBumps++;
				// Each of the first maxSizeIncreases enemy bumps raises the target size by
				// radiusIncrease from the current Size; e.g. three bumps at 25 add 75.
				if (numBumps <= derivedAbility.maxSizeIncreases) {
					if (derivedAbility.growParticlePrefab) {
						derivedAbility._growParticleCache.Spawn (abilityHolder.position3, Quaternion.identity);
					}
					
					abilityHolder.TweenSizeTo (abilityHolder.Size + derivedAbility.radiusIncrease, derivedAbility.animateGrowTime, null);
				}
				// Damage is multiplied on every counted enemy bump, including those past the
				// growth limit.
				abilityHolder.AdjustInProgressBumpDamage (derivedAbility.damageMultiplier);
				if (derivedAbility.comboAudioSequence) {
					derivedAbility.comboAudioSequence.Play (abilityHolder);
				}
			}
		}
	}

	public AudioSequence comboAudioSequence;
	public ParticleSystem growParticlePrefab;
	private ParticleCache _growParticleCache;
	public ParticleSystem shrinkParticlePrefab;
	private ParticleCache _shrinkParticleCache;
	public ParticleSystem idleParticlePrefab;
	private ParticleCache _idleParticleCache;
	public float maxEffectiveBumps = 5;
	public float maxSizeIncreases = 5;
	public float radiusIncrease = 25;
	public float animateGrowTime = 0.3f;
	public float animateShrinkTime = 0.5f;
	
	public override AbilityType AbilityType { 
		get { 
			return AbilityType.ComboBump; 
		}
	}

	public override bool HasBumpEffect {
		get {
			return true;
		}
	}
	
	protected override Context InitialiseDerived (Wrestler wrestler) {
		// Caches are created only for assigned prefabs; every later spawn is guarded by the same
		// prefab check.
		if(growParticlePrefab)
			_growParticleCache = ParticleCache.CacheForPrefab(growParticlePrefab,3);
		if(shrinkParticlePrefab)
			_shrinkParticleCache = ParticleCache.CacheForPrefab(shrinkParticlePrefab,3);
		if(idleParticlePrefab)
			_idleParticleCache = ParticleCache.CacheForPrefab(idleParticlePrefab,2);
		
		ComboBumpContext context = new ComboBumpContext(this,wrestler);
		
		Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
			if (newActive == wrestler && !newActive.MustSkipGo() && !wrestler.MustSkipGo()) {
				Arena.instance.speechBubbleController.SpawnConfirmBubble(wrestler, def);
				if (idleParticlePrefab) {
					// Spawned unplayed and parented to the holder so it follows it during the
					// turn.
					context.idleParticle = _idleParticleCache.Spawn(wrestler.position3,Quaternion.identity,false);
					context.idleParticle.transform.SetParent(wrestler.transform);
				}
			}
		};
		
		return context;
	}
	
	public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		// Favours enemy targets: 1 for an enemy, 0 for a teammate.
		return (target.team == attacker.team) ? 0.0f : 1.0f;
	}
	
	public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		return 0f;
	}
}
