/*
 * Throws a spawned object from the attacker at one chosen wrestler and records the throw for
 * replay. Target selection counts attackable wrestlers on the relevant team, then draws random
 * picks until one can be attacked. Throw builds the object inactive and wires an impact callback.
 * It releases the object once, either from the throw animation or from a delayed fallback call.
 * The enactment wraps the caller's callback so that Update reports done when the thrown object
 * completes. ThrowWeaponEventData stores the throw as registry ids and, on replay, calls Throw
 * again with the same wrestlers and damage type.
 */
using System;
using System.IO;
using UnityEngine;

using Random = UnityEngine.Random;

// ==================== AUTOMATED ATTACKS ===================

/// <summary>
/// An attack that throws something.
/// </summary>
public class SimpleThrow : AutomatedAttack
{
    public GameObject thingToThrow;
    public GameObject impactParticlePrefab;
    public AudioSequence throwAudio;
    public bool useThrowAnimation = true;
    
    
    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        // A charmed attacker picks from its own team; any other attacker picks from the opposing
        // team.
        Team team = attacker.charmed ? attacker.team : attacker.match.GetOtherTeam(attacker.team.team);
        int attackable = 0;

        team.EachWrestler(true, (w) =>
        {
            if (attacker.CanAttack(w))
                attackable++;
        });

        // A charmed attacker needs at least two attackable wrestlers on its team, any other at
        // least one; the random pick then repeats until it lands on a wrestler the attacker can
        // attack.
        if (attackable > (attacker.charmed ? 1 : 0))
        {
            do
            {
                populate[0] = team.GetRandomWrestler(true, attacker);
            } while (!attacker.CanAttack(populate[0]));
        }
        else
        {
            populate[0] = null;
        }


        if (populate[0] == null)
        {
            numPopulated = 0;
            // When nothing qualifies it warns and returns false with zero targets.
            Debug.LogWarningf(this, "Failed to find target for throw");
            return false;
        }

        numPopulated = 1;

        return true;
    }
    

    public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType,
                                    Wrestler[] targets, int numTargets, Ability.Context abilityContext, Action onComplete)
    {
        SimpleThrowEnactment enactment = new SimpleThrowEnactment(this, 
                                                                  attacker, 
                                                                  damageType, 
                                                                  targets, 
                                                                  numTargets, 
                                                                  abilityContext, 
                                                                  onComplete);
        return enactment;
    }
    
    private ThrownObject Throw(Wrestler attacker, Wrestler.DamageType damageType, Wrestler target,
                              Ability.Context abilityContext, Action onComplete)
    {
        // The attack, thrower, damage type and context are filled in, and the object is set
        // inactive until it is released.
        GameObject thrownGO = Instantiate(thingToThrow);
        ThrownObject thrown = thrownGO.GetComponent<ThrownObject>();
        // Only while the replay controller is recording, a ThrowWeaponEventData is made so the
        // throw can be reproduced later by calling Throw again.
        Match.instance.replayController.IfRecording(
            (recordingContext) => new ThrowWeaponEventData(recordingContext, attacker, target, thrown, damageType, attackId));
        thrown.attack = this;
        thrown.thrower = attacker;
        thrown.damageType = damageType;
        thrown.abilityContext = abilityContext;
        thrown.gameObject.SetActive(false);
        // The CallOnComplete callback spawns the impact effect at the hit wrestler, when both a
        // prefab and a hit target exist, before passing completion on.
        thrownGO.AddComponent<CallOnComplete>().onComplete = () =>
        {
            if (impactParticlePrefab != null && thrown.hitTarget)
            {
                impactParticlePrefab.CacheForPrefab(3).Spawn(
                    thrown.hitTarget.position3, 
                    Quaternion.identity);
            }

            onComplete();
        };

        // The object may be released by the animation callback or by the delayed call, whichever
        // fires first; isThrown turns the second into a no-op.
        bool isThrown = false;
        Action ensureThrown = () =>
        {
            if (!isThrown)
            {
                isThrown = true;

                // If the attack is instigated by a death, go no further.
                if (!attacker.dead)
                {
                    // The direction is fixed at release, from the attacker toward the target's
                    // position at that moment. The object is parented under the arena keeping its
                    // local values, then moved to the attacker's position.
                    thrown.direction = (target.position3 - attacker.position3).normalized;
                    thrown.gameObject.SetActive(true);
                    thrownGO.transform.SetParent(Arena.instance.transform, false);
                    thrownGO.transform.position = attacker.position3;
                
                    if (throwAudio != null)
                        throwAudio.Play(attacker);
                }
                else
                {
                    // If the attacker is dead by release time, the object is destroyed without
                    // being thrown.
                    Destroy(thrown.gameObject);
                }
            }
        };
        
        // Fallback release through EventUtils.CallAfter with a delay argument of 2, so the throw
        // happens even if the animation callback has not released it first.
        EventUtils.CallAfter(2, false, () => 
        {
            ensureThrown();
        });
        if (useThrowAnimation)
        {
            attacker.puck.ThrowAnimation(() =>
            {
                ensureThrown();
            });
        }
        else {
            ensureThrown();
        }
        
        return thrown;
    }
    
    public class SimpleThrowEnactment : Enactment
    {
        bool complete = false;

        public SimpleThrowEnactment(SimpleThrow attack, Wrestler attacker, Wrestler.DamageType damageType,
                                    Wrestler[] targets, int numTargets, Ability.Context abilityContext,
                                    Action onComplete)
            : base(attacker, abilityContext)
        {
            // Wraps the caller's callback so that completion also marks this enactment done for
            // Update.
            Action onCompleteRewrite = () =>
            {
                onComplete();
                complete = true;
            };

            // With no target, completion fires at once inside the constructor and nothing is
            // thrown.
            if (targets[0] == null)
            {
                onCompleteRewrite();
                Debug.LogWarningf("Attempt to throw at no target.");
                return;
            }
                
            attack.Throw(attacker, damageType, targets[0], abilityContext, onCompleteRewrite);
        }
        public override bool Update()
        {
            // Returns true while still running, like the other enactments.
            return !complete;
        }
    }

    
    
    /// <summary>
    /// Recording event data for the lockstep replay system.
    /// </summary>
    public class ThrowWeaponEventData : RecordedTurn.EventData
    {
        public int wrestlerIdentifier;
        public int targetIdentifier;
        public int thrownObjectIdentifier;
        private Wrestler.DamageType damageType;
        public string attackId;        

        public ThrowWeaponEventData(RecordingContext context, Wrestler wrestler, Wrestler target, 
                                    ThrownObject thrown, Wrestler.DamageType damageType, string attackId)
            : base(context)
        {
            // Wrestlers and the thrown object are stored as registry ids rather than references,
            // so the data can be written out and resolved again on replay.
            this.wrestlerIdentifier = context.registry.GetId(wrestler);
            this.targetIdentifier = context.registry.GetId(target);
            this.thrownObjectIdentifier = context.registry.GetId(thrown);
            this.damageType = damageType;
            this.attackId = attackId;
        }

        /// <summary>
        /// Reads the fields after the base data in exactly the order Serialize writes them: three
        /// Int32 ids, one byte for the damage type, then the attack id string.
        /// </summary>
        public ThrowWeaponEventData(BinaryReader readFrom)
            : base(readFrom)
        {
            this.wrestlerIdentifier = readFrom.ReadInt32();
            this.targetIdentifier = readFrom.ReadInt32();
            this.thrownObjectIdentifier = readFrom.ReadInt32();
            // The damage type travels as a single byte, so its enum values must fit in 0 to 255.
            damageType = (Wrestler.DamageType) readFrom.ReadByte();
            this.attackId = readFrom.ReadString();
        }

        public override SerializedDataType DataType
        {
            get
            {
                return GetSerializedDataType();
            }
        }

        /// <summary>
        /// Static so the type tag is available without an instance; DataType returns the same
        /// value.
        /// </summary>
        public static SerializedDataType GetSerializedDataType()
        {
            return SerializedDataType.ThrowWeapon;
        }

        public override void Serialize(BinaryWriter writeTo)
        {
            base.Serialize(writeTo);
            writeTo.Write(this.wrestlerIdentifier);
            writeTo.Write(this.targetIdentifier);
            writeTo.Write(this.thrownObjectIdentifier);
            writeTo.Write((byte) damageType);
            writeTo.Write(this.attackId);
        }

        public override void Replay(ReplayContext context)
        {
            Wrestler wrestler = context.registry.Get<Wrestler>(this.wrestlerIdentifier);
            Wrestler target = context.registry.Get<Wrestler>(this.targetIdentifier);
            // The attack is looked up by attackId, and the cast requires the result to be a
            // SimpleThrow.
            SimpleThrow attack = (SimpleThrow) Attacks.instance.GetAttack(attackId);
            // Replays the throw with no ability context and a no-op completion, then registers the
            // new object under the recorded id so that later events naming it resolve.
            ThrownObject thrown = attack.Throw(wrestler, damageType, target, null, () => { });
            context.registry.Register(thrown.gameObject, this.thrownObjectIdentifier);
        }

        public override string ToString()
        {
            return string.Format(
                "[ThrowChairEventData: wrestlerIdentifier={0}, thrownObjectIdentifier={1}, damageType={2}, targetIdentifier={3}, base={4}]",
                wrestlerIdentifier, 
                thrownObjectIdentifier, 
                damageType, 
                targetIdentifier, 
                base.ToString());
        }
    }
}
