/*
 * Lets its holder, while active and flung, lower the countdown charge of teammates it bumps, and
 * caps how many bumps count in each fling. Each wrestler with the ability gets a CountDownContext
 * that counts bumps, and the count goes back to zero whenever the holder is flung. Every charge
 * change goes through TriggerCountDown, which sets the charge, plays audio and, when recording,
 * logs a CountDownEventData. Replay reads that record and calls the same TriggerCountDown with the
 * stored charge, so the replayed charge matches without the decrement being worked out again.
 */
using UnityEngine;

public class CountDown : Ability
{

    #region exposed to rulebook editor

    public AudioSequence countDownAudioSequence;
    /// <summary>
    /// Compared with the int bump counter in EligibleForBump; with 2, the first two qualifying
    /// bumps in a fling count and a third does not.
    /// </summary>
    public float maxEffectiveBumps = 2f;
    /// <summary>
    /// TriggerBumpEffect picks one of these two per target: this one when the bumped teammate's
    /// countdown charges OnTurn, decreaseBumpCountdown when it charges OnBump.
    /// </summary>
    public int decreaseNormalCountdown = 1;
    public int decreaseBumpCountdown = 1;

    #endregion
    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.CountDown;
        }
    }

    public override bool HasBumpEffect
    {
        get
        {
            return true;
        }
    }

    protected override Context InitialiseDerived (Wrestler wrestler)
    {
        var context = new CountDownContext (this, wrestler);
        // Shows a confirm bubble for this wrestler each time it becomes the match's active
        // wrestler, unless it must skip its go.
        Match.instance.onActiveWrestlerChanged += delegate(Wrestler newActive, Wrestler oldActive) {
            if (newActive == wrestler && !newActive.MustSkipGo () && !wrestler.MustSkipGo ()) {
                Arena.instance.speechBubbleController.SpawnConfirmBubble (wrestler, def);
            }
        };
        return context;
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        // Adds 20 only for a same-team target that has a countdown attack; every other target gets
        // 0.
        if (attacker.team != target.team || !target.hasCountdownAttack) {
            return 0;
        }
        return 20;
    }
    
    public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 1;
    }
    public class CountDownContext : DerivedContext<CountDown>
    {

        /// <summary>
        /// Qualifying bumps since the holder's last fling; reset by the onFling handler below.
        /// </summary>
        int numBumps;

        public CountDownContext (CountDown ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
            // Resets on every fling, remote echoes included, so each fling starts with a fresh
            // allowance of bumps.
            abilityHolder.onFling += delegate(Wrestler w, Vector2 fling, bool isRemoteEcho) {
                numBumps = 0;
            };
        }
        public override bool EligibleForBump ()
        {
            return abilityHolder.isActive && abilityHolder.flung && numBumps < derivedAbility.maxEffectiveBumps;
        }

        public override void TriggerBumpEffect (Wrestler other)
        {
            // Self, opponents, teammates without a countdown attack and teammates with charge 0 or
            // below are ignored and do not use up the allowance.
            if (other != abilityHolder && other.team == abilityHolder.team && other.hasCountdownAttack && other.charge > 0) {
                numBumps++;
                // Example: a teammate with charge 3 whose countdown is OnTurn, with
                // decreaseNormalCountdown 1, leads to TriggerCountDown(other, 2).
                var dec = other.countdownAbility.chargeType == CountdownAbility.ChargeType.OnTurn ? derivedAbility.decreaseNormalCountdown : derivedAbility.decreaseBumpCountdown;
                TriggerCountDown (other, other.charge - dec);
            }
        }

        /// <summary>
        /// Takes the absolute new charge rather than a change, so replay can pass the recorded
        /// value straight in.
        /// </summary>
        public void TriggerCountDown (Wrestler other, int newCharge)
        {
            other.SetCharge (newCharge);
            if (derivedAbility.countDownAudioSequence) {
                derivedAbility.countDownAudioSequence.Play (other);
            }
            // The event is built inside the delegate given to IfRecording, and the charge is
            // stored as a short.
            Match.instance.replayController.IfRecording (delegate (RecordingContext recordingContext) {
                return new CountDownEventData (recordingContext, abilityHolder, other, (short)newCharge);
            });
        }
    }

    public class CountDownEventData : RecordedTurn.EventData
    {

        public int wrestlerIdentifier;
        public int otherWrestlerIdentifier;
        public short charge;

        public CountDownEventData (RecordingContext context, Wrestler wrestler, Wrestler other, short charge) : base (context)
        {
            this.wrestlerIdentifier = context.registry.GetId (wrestler);
            this.otherWrestlerIdentifier = context.registry.GetId (other);
            this.charge = charge;
        }

        /// <summary>
        /// Reads the fields after the base data and in Serialize's order: two Int32 ids, then an
        /// Int16 charge.
        /// </summary>
        public CountDownEventData (System.IO.BinaryReader readFrom) : base (readFrom)
        {
            wrestlerIdentifier = readFrom.ReadInt32 ();
            otherWrestlerIdentifier = readFrom.ReadInt32 ();
            charge = readFrom.ReadInt16 ();
        }

        public override SerializedDataType DataType {
            get {
                return GetSerializedDataType ();
            }
        }

        public static SerializedDataType GetSerializedDataType()
        {
            return SerializedDataType.TriggerCountDown;
        }

        public override void Serialize (System.IO.BinaryWriter writeTo)
        {
            base.Serialize (writeTo);
            writeTo.Write (wrestlerIdentifier);
            writeTo.Write (otherWrestlerIdentifier);
            writeTo.Write (charge);
        }

        public override void Replay (ReplayContext context)
        {
            Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
            Wrestler other = context.registry.Get<Wrestler> (otherWrestlerIdentifier);
            // Looks up the holder's CountDown context and applies the recorded charge again,
            // without the eligibility check or the decrement.
            var myContext = (CountDownContext)wrestler.GetAbilityContext (AbilityType.CountDown);
            myContext.TriggerCountDown (other, charge);
        }

        public override string ToString ()
        {
            return string.Format ("[CountDownEventData: wrestlerIdentifier={0}, otherWrestlerIdentifier={1}, charge={2}, base={3}]",
                wrestlerIdentifier, otherWrestlerIdentifier, charge, base.ToString ());
        }
    }
}
