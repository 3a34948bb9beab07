/*
 * A countdown ability that performs an instant attack when its holder ends a fling made with the
 * countdown. The only live trigger is an onFlingEnd handler added in InitialiseCountdown.
 * TriggerAttack performs the attack and, when recording, logs a FinalFuryEventData; replay calls
 * TriggerAttack through the stored holder's context. FinalFuryContext holds no state of its own.
 */
using UnityEngine;

public class FinalFury : CountdownAbility
{

    #region exposed to rulebook editor

    public InstantAttack attack;

    #endregion
    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.FinalFury;
        }
    }

    public override Context InitialiseCountdown (Wrestler wrestler)
    {
        var context = new FinalFuryContext (this, wrestler);
        // Subscribed after the base class's charge handler, so when a fling ends that handler runs
        // first and this one then checks usingCountdown.
        wrestler.onFlingEnd += delegate(Wrestler w) {
            if (wrestler.usingCountdown) {
                TriggerAttack (wrestler, context);
            }
        };
        return context;
    }

    /// <summary>
    /// Used by both live play and replay. The record holds only the holder's id, so replay runs the
    /// attack again rather than restoring its results.
    /// </summary>
    void TriggerAttack (Wrestler wrestler, FinalFuryContext context)
    {
        wrestler.PerformInstantAttack (attack, context);
        Match.instance.replayController.IfRecording (delegate (RecordingContext recordingContext) {
            return new FinalFuryEventData (recordingContext, wrestler);
        });
    }

    public override Vector2 GetFlingVector (Wrestler attacker)
    {
        // Aims this fling the same way as a regular bump attack.
        return attacker.FindFlingVectorForBumpAttack ();
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    public class FinalFuryContext : DerivedContext<FinalFury>
    {
        public FinalFuryContext (FinalFury ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
        }
    }

    public class FinalFuryEventData : RecordedTurn.EventData
    {

        public int wrestlerIdentifier;

        public FinalFuryEventData (RecordingContext context, Wrestler wrestler) : base (context)
        {
            this.wrestlerIdentifier = context.registry.GetId (wrestler);
        }

        public FinalFuryEventData (System.IO.BinaryReader readFrom) : base (readFrom)
        {
            wrestlerIdentifier = readFrom.ReadInt32 ();
        }

        public override SerializedDataType DataType {
            get {
                return GetSerializedDataType ();
            }
        }

        public static SerializedDataType GetSerializedDataType()
        {
            return SerializedDataType.TriggerFinalFury;
        }

        public override void Serialize (System.IO.BinaryWriter writeTo)
        {
            base.Serialize (writeTo);
            writeTo.Write (wrestlerIdentifier);
        }

        public override void Replay (ReplayContext context)
        {
            Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
            var myContext = (FinalFuryContext)wrestler.GetAbilityContext (AbilityType.FinalFury);
            // Reached through the context's derivedAbility because TriggerAttack is private to
            // FinalFury, and this nested class can call it.
            myContext.derivedAbility.TriggerAttack (wrestler, myContext);
        }

        public override string ToString ()
        {
            return string.Format ("[FinalFuryEventData: wrestlerIdentifier={0}, base={1}]",
                wrestlerIdentifier, base.ToString ());
        }
    }
}
