/*
 * Gives a non-active holder the ability to speed up a flung, uncharmed teammate who bumps into it
 * and to scale that teammate's in-progress bump damage. It is limited to maxBoostsPerTurn per turn
 * and applies only while the teammate is no faster than maxSpeed. numBoosts is reset on each
 * active-wrestler change. TriggerBoost records a BoostEventData and plays the particles and audio.
 * Replay calls only TriggerBoost, so playback reproduces the effects but not the speed or damage
 * change.
 */
using UnityEngine;
using System.IO;

public class Boost : Ability {
	public class BoostContext : DerivedContext<Boost> {
		public int numBoosts;
		/// <summary>
		/// Squared limit compared against velocity.sqrMagnitude without taking a square root; set
		/// in InitialiseDerived.
		/// </summary>
		public float maxSpeedSq;
		
		public BoostContext(Boost ability, Wrestler abilityHolder) : base(ability,abilityHolder) {	
		}
		
		public override bool EligibleForBump () {
			Wrestler activeWrestler = Match.instance.activeWrestler;
			// The holder cannot boost itself while it is the active wrestler.
			if (abilityHolder.isActive || (activeWrestler == null)) {
				return false;
			}
			if (activeWrestler.team != abilityHolder.team || activeWrestler.charmed || !activeWrestler.flung) {
				return false;
			}
			if (numBoosts >= derivedAbility.maxBoostsPerTurn) {
				return false;
			}
			// Teammates already moving faster than maxSpeed are not boosted.
			if (activeWrestler.velocity.sqrMagnitude > maxSpeedSq) {
				return false;
			}
			return true;
		}
		
		public override void TriggerBumpEffect(Wrestler other) {
			Wrestler activeWrestler = Match.instance.activeWrestler;
			if (other == activeWrestler) {
				// The count and the damage adjustment apply only when activeWrestler.Boost reports
				// success.
				if (activeWrestler.Boost(derivedAbility.boostFactor)) {
					numBoosts++;
					other.AdjustInProgressBumpDamage (derivedAbility.damageMultiplier);
					TriggerBoost (activeWrestler);
				}
			}
		}

		public void TriggerBoost(Wrestler activeWrestler) {
			Match.instance.replayController.IfRecording (recordingContext => new BoostEventData(recordingContext, abilityHolder, activeWrestler));
			ParticleSystem boosterParticle = derivedAbility._boosterParticleCache.Spawn(abilityHolder.position3,Quaternion.identity);
			// Parenting with worldPositionStays true keeps the spawn position while letting the
			// particle follow the holder.
			boosterParticle.gameObject.transform.SetParent (abilityHolder.transform, true);
			ParticleSystem particle = derivedAbility._boostedParticleCache.Spawn(activeWrestler.position3,Quaternion.identity);
			particle.gameObject.transform.SetParent (activeWrestler.transform, true);
			if (derivedAbility.boostAudioSequence) {
				derivedAbility.boostAudioSequence.Play ();
			}
		}
	}

	public class BoostEventData : RecordedTurn.EventData {
		public int wrestlerIdentifier;
		public int activeWrestlerIdentifier;

		public BoostEventData(RecordingContext context, Wrestler wrestler, Wrestler activeWrestler) : base(context) {
			wrestlerIdentifier = context.registry.GetId (wrestler);
			activeWrestlerIdentifier = context.registry.GetId (activeWrestler);
		}

		public BoostEventData(BinaryReader readFrom) : base(readFrom) {
			wrestlerIdentifier = readFrom.ReadInt32 ();
			activeWrestlerIdentifier = readFrom.ReadInt32 ();
		}

		public override SerializedDataType DataType {
			get {
				return GetSerializedDataType ();
			}
		}

		public static SerializedDataType GetSerializedDataType () {
			return SerializedDataType.TriggerBoost;
		}

		public override void Serialize (BinaryWriter writeTo) {
			base.Serialize (writeTo);
			writeTo.Write (wrestlerIdentifier);
			writeTo.Write (activeWrestlerIdentifier);
		}

		public override void Replay (ReplayContext context) {
			Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
			Wrestler activeWrestler = context.registry.Get<Wrestler> (activeWrestlerIdentifier);
			BoostContext triggeringContext = (BoostContext)wrestler.GetAbilityContext (AbilityType.Boost);

			triggeringContext.TriggerBoost (activeWrestler);
		}

		public override string ToString () {
			return string.Format ("[BoostEventData: wrestlerIdentifier={0}, activeWrestlerIdentifier={1}, base={2}]", wrestlerIdentifier, activeWrestlerIdentifier, base.ToString ());
		}
	}

	public ParticleSystem boostedParticlePrefab;
	public ParticleSystem boosterParticlePrefab;
	public AudioSequence boostAudioSequence;
	/// <summary>
	/// Both caches are fields of the ability and are replaced, at size 10, each time
	/// InitialiseDerived runs.
	/// </summary>
	private ParticleCache _boostedParticleCache;
	private ParticleCache _boosterParticleCache;
	public int maxBoostsPerTurn = 5;
	public float maxSpeed;
	public float boostFactor = 1.2f;
	
	public override AbilityType AbilityType { 
		get { return AbilityType.Boost; }
	}
	
	protected override Context InitialiseDerived (Wrestler wrestler) {
		var context = new BoostContext(this,wrestler);

		_boostedParticleCache = ParticleCache.CacheForPrefab(boostedParticlePrefab,10);
		_boosterParticleCache = ParticleCache.CacheForPrefab(boosterParticlePrefab,10);
		
		Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
			context.numBoosts = 0;
			
			if (newActive.team == wrestler.team && newActive != wrestler && !newActive.MustSkipGo() && !wrestler.MustSkipGo()) {
				Arena.instance.speechBubbleController.SpawnSpeechBubble(wrestler, def);
			}
		};

		context.maxSpeedSq = maxSpeed * maxSpeed;
		
		return context;
	}
	
	public override bool HasBumpEffect {
		get {
			return true;
		}
	}
	
	public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		//we can't use it on the enemy
		return 0;
	}
	
	public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		//we can't use it if the target isn't on our team
		if (attacker.team != target.team) {
			return 0;
		}
		
		// Worked example: damageMultiplier 1.5 and boostFactor 1.2 give (1.5 - 1) * 1.2 * 3 = 1.8.
		float ret = (damageMultiplier - 1) * boostFactor * 3;
	
		return ret;
	}
}
