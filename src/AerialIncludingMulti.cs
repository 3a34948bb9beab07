/*
 * Lets the holder climb a turnbuckle when it enters a corner during a teammate's turn, then launch
 * an aerial attack when that corner releases it. InitialiseDerived subscribes to every corner's
 * onEnterDuringTurn. An accepted entry calls GotoTurnbuckle and queues a one-shot release handler
 * that calls ReleaseFromTurnbuckle. The static numAccepted and target are shared by every instance
 * of this class and reset on each active-wrestler change. numAccepted raises the damage multiplier
 * geometrically, and target carries the result of one release into the next. Both steps record
 * events whose Replay calls the same context methods again.
 */
using UnityEngine;
using System;
using System.IO;

public class AerialIncludingMulti : Ability {
	public class AerialIncludingMultiContext : DerivedContext<AerialIncludingMulti> {
		public bool turnbuckleUsed;

		public AerialIncludingMultiContext(AerialIncludingMulti ability, Wrestler abilityHolder) : base(ability,abilityHolder) {
		}

		public override float GetDamageMultiplier () {
			// The multiplier grows with how many wrestlers were accepted this turn: with
			// multiMultiplier 2 and numAccepted 3, the base multiplier is scaled by 2^2 = 4. It
			// uses the shared count at the moment damage is computed.
			return Mathf.Pow (derivedAbility.multiMultiplier,numAccepted-1) * base.GetDamageMultiplier ();
		}

		public void GotoTurnbuckle(CornerBumper corner, int cornerIdx) {
			// The event is recorded before acting; its corner index is later used by Replay to
			// look the corner up in Arena.GetCorners.
			Match.instance.replayController.IfRecording (recordingContext => new GoToTurnbuckleEventData (recordingContext, abilityHolder, (byte)cornerIdx));
			abilityHolder.puck.AerialActivated ();
			// Blocks this holder from being accepted by another corner for the rest of the turn.
			turnbuckleUsed = true;
			derivedAbility.attack.ropesCommentary.Play ();
			corner.Accept (abilityHolder);
		}

		public Wrestler ReleaseFromTurnbuckle(Wrestler target, System.Action onComplete) {
			ParticleSystem trailParticles = abilityHolder.AddTrail (derivedAbility.trailParticlesPrefab);
			// The trail can be removed either when the aerial completes or when the match
			// completes. Nulling trailParticles turns the second call into a no-op through the
			// truthiness check.
			System.Action disableTrail = () => {
				if (trailParticles) {
					abilityHolder.DisableTrail(derivedAbility.trailParticlesPrefab, trailParticles);
				}

				trailParticles = null;
			};

			// PerformAerial may resolve a different target from the one passed in. That resolved
			// target is both recorded and returned so the next release can start from it.
			target = abilityHolder.PerformAerial (derivedAbility.attack, this, target, w2 => {
				disableTrail();
				// Unsubscribes so a later match completion does not run the cleanup again.
				Match.instance.onComplete -= disableTrail;
				onComplete();
			});

			Match.instance.onComplete += disableTrail;

			Match.instance.replayController.IfRecording(recordingContext => new ReleaseFromTurnbuckleEventData(recordingContext, abilityHolder, target));

			return target;
		}
	}

	public class GoToTurnbuckleEventData : RecordedTurn.EventData {
		public int wrestlerIdentifier;
		public byte cornerIdx;

		public GoToTurnbuckleEventData(RecordingContext context, Wrestler wrestler, byte cornerIdx) : base(context) {
			wrestlerIdentifier = context.registry.GetId (wrestler);
			this.cornerIdx = cornerIdx;
		}

		public GoToTurnbuckleEventData(BinaryReader readFrom) : base(readFrom) {
			wrestlerIdentifier = readFrom.ReadInt32 ();
			cornerIdx = readFrom.ReadByte ();
		}

		public override SerializedDataType DataType {
			get {
				return GetSerializedDataType ();
			}
		}

		public static SerializedDataType GetSerializedDataType () {
			return SerializedDataType.GotoTurnbuckle;
		}

		public override void Serialize (BinaryWriter writeTo) {
			base.Serialize (writeTo);
			writeTo.Write (wrestlerIdentifier);
			writeTo.Write (cornerIdx);
		}

		public override void Replay (ReplayContext context) {
			Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
			AerialIncludingMultiContext triggeringContext = (AerialIncludingMultiContext)wrestler.GetAbilityContext (AbilityType.AerialIncMulti);
			
			CornerBumper corner = Arena.instance.GetCorners () [cornerIdx];
			
			triggeringContext.GotoTurnbuckle(corner, cornerIdx);
		}

		public override string ToString () {
			return string.Format ("[GoToTurnbuckleEventData: wrestlerIdentifier={0}, cornerIdx={1}, base={2}]", wrestlerIdentifier, cornerIdx, base.ToString ());
		}
	}

	public class ReleaseFromTurnbuckleEventData : RecordedTurn.EventData {
		public int wrestlerIdentifier;
		public int targetWrestlerIdentifier;

		public ReleaseFromTurnbuckleEventData(RecordingContext context, Wrestler wrestler, Wrestler target) : base(context) {
			wrestlerIdentifier = context.registry.GetId (wrestler);
			targetWrestlerIdentifier = context.registry.GetId (target);
		}

		public ReleaseFromTurnbuckleEventData(BinaryReader readFrom) : base(readFrom) {
			wrestlerIdentifier = readFrom.ReadInt32 ();
			targetWrestlerIdentifier = readFrom.ReadInt32 ();
		}

		public override SerializedDataType DataType {
			get {
				return GetSerializedDataType ();
			}
		}

		public static SerializedDataType GetSerializedDataType () {
			return SerializedDataType.ReleaseFromTurnbuckle;
		}

		public override void Serialize (BinaryWriter writeTo) {
			base.Serialize (writeTo);
			writeTo.Write (wrestlerIdentifier);
			writeTo.Write (targetWrestlerIdentifier);
		}

		public override void Replay (ReplayContext context) {
			Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
			Wrestler target = context.registry.Get<Wrestler> (targetWrestlerIdentifier);
			AerialIncludingMultiContext triggeringContext = (AerialIncludingMultiContext)wrestler.GetAbilityContext (AbilityType.AerialIncMulti);

			// Replay supplies an empty completion callback, so no follow-up action is chained
			// during playback.
			triggeringContext.ReleaseFromTurnbuckle(target, ()=>{});
		}

		public override string ToString () {
			return string.Format ("[ReleaseFromTurnbuckleEventData: wrestlerIdentifier={0}, targetWrestlerIdentifier={1}, base={2}]", wrestlerIdentifier, targetWrestlerIdentifier, base.ToString ());
		}
	}

	public TurnbuckleAttack attack;
	public ParticleSystem trailParticlesPrefab;
	/// <summary>
	/// Static, so it is shared across every AerialIncludingMulti; each release writes its resolved
	/// target here for the next one.
	/// </summary>
	private static Wrestler target;
	public float multiMultiplier = 2.0f;
	/// <summary>
	/// Static count of wrestlers accepted onto turnbuckles this turn, read by GetDamageMultiplier.
	/// </summary>
	private static int numAccepted = 0;

	public override AbilityType AbilityType { 
		get { return AbilityType.AerialIncMulti; }
	}

	protected override Context InitialiseDerived (Wrestler wrestler) {
		var context = new AerialIncludingMultiContext(this,wrestler);

		Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
			context.turnbuckleUsed = false;
			
			if (newActive.team == wrestler.team && newActive != wrestler && !newActive.MustSkipGo() && !wrestler.MustSkipGo()) {
				Arena.instance.speechBubbleController.SpawnSpeechBubble(wrestler, def);
			}
			// Clears the shared chain state at every turn change.
			numAccepted = 0;
			target = null;
		};

		CornerBumper[] corners = Arena.instance.GetCorners ();
		for (int i = 0; i < corners.Length; i++) {
			CornerBumper corner = corners[i];
			// The for-loop variable is shared by all iterations, so each closure needs its own
			// copy of the index.
			int idx = i;

			corner.onEnterDuringTurn += (Wrestler w) => {
				// Accepts only this holder, once per turn, during its own team's turn, and only
				// when it has no turns to miss.
				if (w == wrestler && !context.turnbuckleUsed && Match.instance.activeWrestler.team == w.team && w.turnsToMiss == 0) {
					// A non-active teammate is always accepted. The active wrestler itself is
					// accepted only after someone is already on a turnbuckle, and its attack is
					// then cancelled.
					if (!w.isActive || numAccepted > 0) {
						context.GotoTurnbuckle(corner, idx);
						numAccepted++;
						corner.onReleaseOneShot += (Action onComplete) => {
							// Passes the shared target in and stores the returned one, so chained
							// releases aim from the previous result.
							target = context.ReleaseFromTurnbuckle(target, onComplete);
						};
						if(w.isActive)
							w.CancelAttack();
					}
				}
			};
		}

		return context;
	}
	public override bool IsTurnbuckleAbility () {
		return true;
	}
	
	public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		return 0;
	}
	
	public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		//cannot use on teammates
		return 0;
	}
}
