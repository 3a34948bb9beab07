/*
 * Lets the ability holder fire an area damage attack, at most once per turn, when a flung,
 * uncharmed teammate who is the active wrestler bumps into it. The context's tagUsed flag is
 * cleared by the turn-change handler registered in InitialiseDerived. TriggerBumpEffect sets the
 * flag and then calls TriggerAttack. TriggerAttack performs the attack and, while recording,
 * stores a TriggerAOEEventData. On replay that event looks up the holder's context and calls
 * TriggerAttack directly, skipping the bump checks.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.IO;

public class AOEAttack : Ability {
	public class AOEAttackContext : DerivedContext<AOEAttack> {
		public bool tagUsed;

		public AOEAttackContext(AOEAttack ability, Wrestler abilityHolder) : base(ability,abilityHolder) {	
		}

		/// <summary>
		/// Refuses the bump once the tag has fired this turn, when there is no active wrestler, or
		/// when that wrestler is an enemy, charmed or not currently flung.
		/// </summary>
		public override bool EligibleForBump () {
			Wrestler activeWrestler = Match.instance.activeWrestler;
			return !tagUsed && (activeWrestler != null) && (activeWrestler.team == abilityHolder.team) &&
				!activeWrestler.charmed && activeWrestler.flung;
		}

		public override void TriggerBumpEffect(Wrestler other) {
			Wrestler activeWrestler = Match.instance.activeWrestler;
			// Only contact with the active wrestler fires the attack. tagUsed is set first, so
			// EligibleForBump rejects any later bump in the same turn.
			if (other == activeWrestler) {
				tagUsed = true;
				TriggerAttack ();
			}
		}

		public void TriggerAttack() {
			abilityHolder.PerformInstantAttack (derivedAbility.attack, this);
			Match.instance.replayController.IfRecording (recordingContext => new TriggerAOEEventData (recordingContext, abilityHolder));
		}
	}

	public DamageAoE attack;

	protected override Context InitialiseDerived (Wrestler wrestler) {
		AOEAttackContext context = new AOEAttackContext(this,wrestler);

		// Runs on every turn change, re-arming the tag. It also shows a speech bubble when a
		// teammate other than the holder starts a turn and neither of them must skip it.
		Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
			context.tagUsed = false;

			if (newActive.team == wrestler.team && newActive != wrestler && !newActive.MustSkipGo() && !wrestler.MustSkipGo()) {
				Arena.instance.speechBubbleController.SpawnSpeechBubble(wrestler, def);
			}
		};

		return context;
	}

	public override AbilityType AbilityType { 
		get { return AbilityType.AOEAttack; }
	}

	public override bool HasBumpEffect {
		get { 
			return true;
		}
	}

	public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		return 0;
	}

	/// <summary>
	/// Scores only teammate targets, adding attacker.attack * damageMultiplier once per wrestler in
	/// range; e.g. three in range, attack 10, multiplier 1.5 gives 45.
	/// </summary>
	public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
		if (attacker.team != target.team) {
			return 0;
		}
		float ret = 0;
		attack.EachTargetInRange (attacker, w => ret += attacker.attack * damageMultiplier);
		return ret;
	}

	public class TriggerAOEEventData : RecordedTurn.EventData {
		public int wrestlerIdentifier;

		public TriggerAOEEventData(RecordingContext context, Wrestler wrestler) : base(context) {
			wrestlerIdentifier = context.registry.GetId (wrestler);
		}

		/// <summary>
		/// Reads fields in the same order Serialize writes them: the base data first, then the
		/// Int32 id.
		/// </summary>
		public TriggerAOEEventData(BinaryReader readFrom) : base(readFrom) {
			wrestlerIdentifier = readFrom.ReadInt32 ();
		}

		public override SerializedDataType DataType {
			get {
				return GetSerializedDataType ();
			}
		}

		public static SerializedDataType GetSerializedDataType () {
			return SerializedDataType.TriggerAOE;
		}

		public override void Serialize (BinaryWriter writeTo) {
			base.Serialize (writeTo);
			writeTo.Write (wrestlerIdentifier);
		}

		public override void Replay (ReplayContext context) {
			Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
			// The cast assumes the registered wrestler holds this ability; TriggerAttack then
			// re-runs the attack and records nothing unless recording.
			AOEAttackContext triggeringContext = (AOEAttackContext)wrestler.GetAbilityContext (AbilityType.AOEAttack);

			triggeringContext.TriggerAttack ();
		}

		public override string ToString () {
			return string.Format ("[TriggerAOEEventData: wrestlerIdentifier={0}, base={1}]", wrestlerIdentifier, base.ToString ());
		}
	}
}
