/*
 * Lets a holder that is not active heal damaged teammates through bump effects while an uncharmed
 * teammate is the flung active wrestler. HealContext checks eligibility and heals by healFraction
 * of the target's maximum HP, with particles and audio. Each heal is recorded as HealEventData,
 * and replay calls the same Heal on the holder's context. The holder also shows particles when
 * activated, and AI targeting scores the holder by how much it could heal the attacker.
 */
using UnityEngine;

public class Heal : Ability
{

    #region exposed to rulebook editor

    public ParticleSystem particlePrefab;
    public ParticleSystem healerParticlePrefab;
    public AudioSequence healAudioSequence;
    public float healFraction = 0.25f;

    #endregion

    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.Heal;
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
        var context = new HealContext (this, wrestler);
        var healerParticles = ParticleCache.CacheForPrefab (healerParticlePrefab, 20);
        ActivateParticleOnWrestlerActivation (wrestler, healerParticles, false, true);
        return context;
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        // Scores the holder for a same-team attacker as the HP it could restore, the smaller of
        // healFraction of max HP and the missing HP: HPMax 100, 90 HP, fraction 0.25 gives min(25,
        // 10) = 10. Opponents and full-health attackers get 0.
        if (attacker.team != target.team) {
            return 0;
        }
        var health = attacker.health;
        if (health.hitPoints >= health.HPMax) {
            return 0;
        }

        return Mathf.Min (attacker.health.HPMax * healFraction, health.HPMax - health.hitPoints);

    }

    public class HealContext : DerivedContext<Heal>
    {
        ParticleCache particleCache;

        public HealContext (Heal ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
            particleCache = ParticleCache.CacheForPrefab (ability.particlePrefab, 20);
        }

        public override bool EligibleForBump ()
        {
            // Eligibility depends on the match's active wrestler rather than the holder: the
            // holder must be inactive while a teammate is flung.
            Wrestler myInitialWrestler = Match.instance.activeWrestler;
            return !abilityHolder.isActive && myInitialWrestler != null && 
                myInitialWrestler.team == abilityHolder.team && !myInitialWrestler.charmed && myInitialWrestler.flung;
        }

        public override void TriggerBumpEffect (Wrestler other)
        {
            // Full-health wrestlers and opponents get nothing, and nothing is recorded for them.
            if (other.health.hitPoints < other.health.HPMax && other.team == abilityHolder.team) {
                Heal (other);
            }
        }

        public void Heal (Wrestler other)
        {
            // The record holds only the two ids; replay works out the amount again from the
            // target's HPMax.
            Match.instance.replayController.IfRecording (delegate (RecordingContext recordingContext) {
                return new HealEventData (recordingContext, abilityHolder, other);
            });
            // If Spawn returns null, the heal still happens, only without particles.
            var particleInstance = particleCache.Spawn (other.puck.notShadow.transform.position, Quaternion.identity, true);
            if (particleInstance != null) {
                particleInstance.transform.SetParent (other.puck.notShadow.transform, true);
            }
            // The amount is truncated to an int: HPMax 130 at 0.25 gives 32.5, applied as 32.
            other.health.ApplyHeal ((int)(other.health.HPMax * derivedAbility.healFraction), this);
            if (derivedAbility.healAudioSequence) {
                derivedAbility.healAudioSequence.Play (null, null);
            }
        }
    }

    public class HealEventData : RecordedTurn.EventData
    {

        public int wrestlerIdentifier;
        public int otherWrestlerIdentifier;

        public HealEventData (RecordingContext context, Wrestler wrestler, Wrestler other) : base (context)
        {
            this.wrestlerIdentifier = context.registry.GetId (wrestler);
            this.otherWrestlerIdentifier = context.registry.GetId (other);
        }

        public HealEventData (System.IO.BinaryReader readFrom) : base (readFrom)
        {
            // Reads the two ids in the order Serialize writes them, after the base data.
            wrestlerIdentifier = readFrom.ReadInt32 ();
            otherWrestlerIdentifier = readFrom.ReadInt32 ();
        }

        public override SerializedDataType DataType {
            get {
                return GetSerializedDataType ();
            }
        }

        public static SerializedDataType GetSerializedDataType()
        {
            return SerializedDataType.TriggerHeal;
        }

        public override void Serialize (System.IO.BinaryWriter writeTo)
        {
            base.Serialize (writeTo);
            writeTo.Write (wrestlerIdentifier);
            writeTo.Write (otherWrestlerIdentifier);
        }

        public override void Replay (ReplayContext context)
        {
            Wrestler wrestler = context.registry.Get<Wrestler> (wrestlerIdentifier);
            Wrestler other = context.registry.Get<Wrestler> (otherWrestlerIdentifier);
            var myContext = (HealContext)wrestler.GetAbilityContext (AbilityType.Heal);
            myContext.Heal (other);
        }

        public override string ToString ()
        {
            return string.Format ("[HealEventData: wrestlerIdentifier={0}, base={1}]",
                wrestlerIdentifier, base.ToString ());
        }

    }
}
