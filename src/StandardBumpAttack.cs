/*
 * Implements the standard fling-and-bump attack. StartAttack turns a fling vector into a velocity
 * pointing the other way, switches drag off, reduces mass, adds a trail and returns a State. Every
 * other method takes that state and casts it back to State, so only states made here may be passed
 * in. UpdateState restores drag and mass once endTime seconds pass. When speed drops to the stop
 * threshold, it removes the trail and handlers and returns false. Damaging bumps go through
 * TriggerBump, which also records a TriggerBumpEventData so a replay can repeat the same call from
 * registry ids.
 */
using System;
using System.IO;
using UnityEngine;

public class StandardBumpAttack : BumpAttack, IRegularBumpAttack {
    /// <summary>
    /// The fraction of the maximum kept by the shortest flings, used for both speed and energy.
    /// </summary>
    private const float MIN_SPEED_FRACTION = 0.05f;
    private const float MIN_CONSTITUTION_FRACTION = 0.05f;
    /// <summary>
    /// Extra fling length beyond the wrestler's radius that is added to the lower end of the energy
    /// interpolation range.
    /// </summary>
    private const float MIN_CONSTITUTION_WINDOW = 75f;
    /// <summary>
    /// Compared against squared speed, so the stop speed is √30, about 5.5.
    /// </summary>
    private const float STOP_SPEED_SQR = 30f;
    private const float SPEED_MULTIPLIER = 100f;
    /// <summary>
    /// Holds per-fling data for one attacker; attackTime builds up each UpdateState call and is
    /// compared with endTime.
    /// </summary>
    private class State : IBumpAttackState {
        public Action<Wrestler, Wrestler, Collision2D> onBump { get; set; }
        public Wrestler Attacker { get; private set; }
        public float firstSpeed;
        public Vector2 firstVelocity;
        public float boostLevel, attackTime;
        public float endTime;
        public float damageMultiplier;
        /// <summary>
        /// Set once drag and mass are restored. It keeps the mass from being divided more than once
        /// and makes Boost refuse further boosts.
        /// </summary>
        public bool dragMassRestored;
        public ParticleSystem trailParticles;
        public StandardBumpAttack attack;

        public State(StandardBumpAttack attack, Wrestler attacker) {
            Attacker = attacker;
            this.attack = attack;
        }

        public float BoostLevel { get { return boostLevel; } }

        /// <summary>
        /// Hooked to the attacker's death and to match completion. It acts only while a trail is
        /// still present, so it does nothing after the fling has already been cleaned up.
        /// </summary>
        public void OnEndFling() {
            if (trailParticles != null) {
                Attacker.DisableTrail(attack.trailParticlesPrefab, trailParticles);
                trailParticles = null;
                attack.RestoreDragAndMass(this);
            }
        }
    }

    // Data controlling the behaviour of the attack always, eg: constitution value
    public ParticleSystem trailParticlesPrefab;
    public AudioSequence bumpAudioSequence;
    public AudioSequence startAudioSequence;

    public float speedBoost = 1f;
    public float energyBoost = 1f;
    public float collideeKick = 1.5f; // kick multiplied by the relative velocity along the impact normal

    #region implemented abstract members of AttackBase

    /// <summary>
    /// For example, speed 3 × initialSpeed 1 × speedBoost 1 × 100 gives 300.
    /// </summary>
    public override float MaxSpeed(Wrestler attacker) {
        return attacker.speed * SingletonClass<DebugSettings>.instance.initialSpeed * speedBoost * SPEED_MULTIPLIER;
    }

    /// <summary>
    /// Energy is energyBoost × constitution × the AI or player constitution multiplier. Boosted AI
    /// attacks also get the countdown multiplier. The result is interpolated by fling length from
    /// 5% of that value up to the full value, with the range ending at 280 (20 × 14). StartAttack
    /// uses it as endTime.
    /// </summary>
    public float GetEnergyForFling(Wrestler attacker, Vector2 flingVector) {
        float attackerEnergy = energyBoost * 
            attacker.constitution * 
            (attacker.isAI ? SingletonClass<DebugSettings>.instance.constitutionAiMultiplier : SingletonClass<DebugSettings>.instance.constitutionMultiplier);

        // IsSpecial is true when the attack has a speed or energy boost.
        if (attacker.isAI && IsSpecial) {
            attackerEnergy *= MetaGame.meta.constitutionAiCountdownMultiplier;
        }

        // Linearly intepolate from one value to the next over a certain range
        return MathEx.Lerp(attackerEnergy * MIN_SPEED_FRACTION, attackerEnergy, flingVector.magnitude, attacker.radius + MIN_CONSTITUTION_WINDOW, 20 * 14f);
    }

    /// <summary>
    /// Same interpolation as energy, but the range starts at the wrestler's radius without the 75
    /// extra.
    /// </summary>
    public float GetSpeedForFling(Wrestler attacker, Vector2 flingVector) {
        float attackerSpeed = MaxSpeed(attacker);
        return MathEx.Lerp(attackerSpeed * MIN_SPEED_FRACTION, attackerSpeed, flingVector.magnitude, attacker.radius, 20 * 14f);
    }

    /// <summary>
    /// The total is the distance covered before drag returns plus the tail covered while drag slows
    /// the wrestler.
    /// </summary>
    public float EstimateTravelDistance(Wrestler attacker, Vector2 flingVector) {
        float speed1 = EstimateTravelDistanceBeforeSlowDown(attacker, flingVector);
        float speed2 = EstimateTravelDistanceDuringSlowDown(attacker, flingVector);
        return speed2 + speed1;
    }

    /// <summary>
    /// Energy serves as a duration (endTime), so speed × energy is the distance for that phase: 300
    /// × 0.5 s = 150.
    /// </summary>
    public float EstimateTravelDistanceBeforeSlowDown(Wrestler attacker, Vector2 flingVector) {
        float speed = GetSpeedForFling(attacker, flingVector);
        float energy = GetEnergyForFling(attacker, flingVector);
        return energy * speed;
    }

    /// <summary>
    /// Treats drag as multiplying speed by d = 1/(1 + dt·drag) every fixed step, so the sum over
    /// steps is v·d·dt/(1−d). With dt 0.02, drag 5 and v 300: d ≈ 0.909, giving about 60 units.
    /// </summary>
    public float EstimateTravelDistanceDuringSlowDown(Wrestler attacker, Vector2 flingVector) {
        // the additional distance is computed by summing up to infinity
        float dragMultiplier = 1f / (1f + Time.fixedDeltaTime * SingletonClass<DebugSettings>.instance.drag);
        float lastEnergy = GetSpeedForFling(attacker, flingVector) * dragMultiplier;
        float nextValue = lastEnergy * Time.fixedDeltaTime / (1f - dragMultiplier);
        return nextValue;
    }

    public override IBumpAttackState StartAttack(Wrestler attacker, Vector2 flingVector, Ability.Context abilityContext) {
        // The bump moves opposite to the fling vector.
        var bumpDirection = -flingVector.normalized;
        var bumpSpeed = GetSpeedForFling(attacker, flingVector);
        var attackVelocity = bumpDirection * bumpSpeed;
        attacker.EnableDrag(false);
        attacker.velocity = attackVelocity;
        // Mass is multiplied by massReductionFactor here and divided by it in RestoreDragAndMass.
        // The start mass comes back exactly only if that setting is unchanged in between.
        attacker.SetMass(attacker.rigidbody.mass * SingletonClass<DebugSettings>.instance.massReductionFactor);
        var state = new State(this, attacker) {
            dragMassRestored = false,
            firstSpeed = bumpSpeed,
            firstVelocity = attackVelocity,
            boostLevel = 1f,
            damageMultiplier = 1f,
            endTime = GetEnergyForFling(attacker, flingVector),
            trailParticles = attacker.AddTrail(trailParticlesPrefab)
        };

        if (startAudioSequence) {
            startAudioSequence.Play(attacker);
        }

        // These handlers let a death or the end of the match clean up the fling; the stop branch
        // of UpdateState and Abort remove them.
        attacker.health.onDeath += state.OnEndFling;
        Match.instance.onComplete += state.OnEndFling;

        return state;
    }

	public override bool UpdateState(IBumpAttackState istate) {
		State state = (State)istate;
		Wrestler attacker = state.Attacker;
        // Uses the frame's deltaTime, so endTime is measured in seconds of frame time.
        state.attackTime += Time.deltaTime;
        // The drag-free phase ends when time runs out or no living opponents remain; from then on
        // drag slows the wrestler.
        if (state.attackTime > state.endTime || !attacker.hasLivingOpponents) {
            RestoreDragAndMass(state);
        } else if (SingletonClass<DebugSettings>.instance.maintainSpeed) {
            // Holds speed at firstSpeed × boostLevel in the current direction, so bounces keep
            // their new heading. For example, 300 × 1.5 gives 450.
            attacker.velocity = attacker.velocity.normalized * state.firstSpeed * state.boostLevel;
        }

        // Ends only when the wrestler is slow and the rigidbody's drag is nonzero; returning false
        // signals the attack is over, and true keeps it running.
        if (attacker.velocity.sqrMagnitude <= STOP_SPEED_SQR && attacker.rigidbody.drag != 0) {
            attacker.DisableTrail(trailParticlesPrefab, state.trailParticles);
            state.trailParticles = null;
            RestoreDragAndMass(state);
            attacker.health.onDeath -= state.OnEndFling;
            Match.instance.onComplete -= state.OnEndFling;
            return false;
        }

        return true;
	}
	
	/// <summary>
	/// Repeats the stop branch's cleanup for an attack cut short.
	/// </summary>
	public override void Abort(IBumpAttackState istate) {
        State state = (State)istate;
        RestoreDragAndMass(state);
        state.Attacker.DisableTrail(trailParticlesPrefab, state.trailParticles);
        state.trailParticles = null;

        state.Attacker.health.onDeath -= state.OnEndFling;

        // Unsubscribes from onComplete only when a Match instance exists and that event has
        // handlers.
        if (Match.instance && Match.instance.onComplete != null) {
            Match.instance.onComplete -= state.OnEndFling;
		}
	}
	#endregion

    /// <summary>
    /// Runs at most once per state. It divides out the reduction from StartAttack: mass 10 × 0.5 =
    /// 5 during the fling, then 5 / 0.5 = 10 again.
    /// </summary>
    private void RestoreDragAndMass(State state) {
        if (!state.dragMassRestored) {
            Wrestler attacker = state.Attacker;
            attacker.SetMass(attacker.rigidbody.mass / SingletonClass<DebugSettings>.instance.massReductionFactor);
            attacker.EnableDrag(true);
            state.dragMassRestored = true;
        }
    }

    public override void HandleCollision(IBumpAttackState istate, Wrestler attacker, Wrestler collidee, Collision2D collision) {
        if (collidee.health.hitPoints <= 0) {
            // Ignore collision with a dead wrestler
            return;
        }

        if (attacker.isActive) {
            // We only apply forces to wrestler that we own ourselves
            var impactAlongNormal = (Vector2)Vector3.Project(collision.relativeVelocity, collision.contacts[0].normal);
            var extraForce = impactAlongNormal * collideeKick;
            collidee.AddForce(extraForce, ForceMode2D.Impulse);

            // Against a collidee that is almost still, the attacker's velocity is set to the
            // outgoing direction off the contact normal. If the attacker's own last velocity is
            // also near zero, the original fling velocity is used in its place.
            if (collidee.lastVelocity.sqrMagnitude < 0.01f) {
                var state = (State)istate;
                var attackerVelocity = attacker.lastVelocity.magnitude < 0.01f ? state.firstVelocity : attacker.lastVelocity;
                attacker.velocity = Wrestler.GetOutgoingDirectionForCollisionWithStationary(attackerVelocity, collision.contacts[0].normal);
            }
        }

        if (attacker.CanAttack(collidee)) {
            var state = (State)istate;
            // A null state falls back to a multiplier of 1.
            float damageMultiplier = state == null ? 1f : state.damageMultiplier;
            TriggerBump(attacker, collidee, damageMultiplier);
        }

        base.HandleCollision(istate, attacker, collidee, collision);
    }

    public void TriggerBump(Wrestler attacker, Wrestler collidee, float damageMultiplier) {
        // Recording comes first so a replay can repeat this call with the same attacker, collidee
        // and multiplier; the event data is built inside the callback given to IfRecording.
        Match.instance.replayController.IfRecording((recordingContext) => {
            return new TriggerBumpEventData(recordingContext, attacker, this, collidee, damageMultiplier);
        });

        Arena.instance.bumpImpactCameraShaker.Shake(attacker.lastVelocity);

        // The direction passed runs from the collidee to the attacker.
        attacker.ApplyBumpPain(collidee, this, bumpAudioSequence, attacker.position3 - collidee.position3, damageMultiplier);
    }

    /// <summary>
    /// A speedBoost counts only above 1.01, while any energyBoost above 1 counts.
    /// </summary>
    public bool IsSpecial {
        get {
            return speedBoost > 1.01f || energyBoost > 1f;
        }
    }

    #region IBumpAttack implementation

    /// <summary>
    /// Refused once drag and mass are restored. Factors compound: 1.5 and then 2 give a boostLevel
    /// of 3.
    /// </summary>
    public override bool Boost(IBumpAttackState istate, float factor) {
        State state = (State)istate;
        if (state.dragMassRestored) {
            return false;
        }

        state.boostLevel *= factor;
        return true;
    }

    /// <summary>
    /// Damage factors compound the same way, with no phase check, so they apply to every later bump
    /// of this fling.
    /// </summary>
    public override bool AdjustDamage(IBumpAttackState istate, float factor) {
        State state = (State)istate;
        state.damageMultiplier *= factor;
        return true;
    }

    #endregion

    /// <summary>
    /// Base replay event for bump attacks. After the base data it writes the wrestler's registry id
    /// as an int32, then the attack id as a string; the BinaryReader constructor reads them back in
    /// that order.
    /// </summary>
    public abstract class TriggerBumpAttackEventData : RecordedTurn.EventData {
        public int wrestlerIdentifier;
        public string attackId;  // This is now used to identify all types of bump attacks

        public TriggerBumpAttackEventData(RecordingContext context, Wrestler wrestler, string attackId) : base(context) {
            this.wrestlerIdentifier = context.registry.GetId(wrestler);
            this.attackId = attackId;
        }

        public TriggerBumpAttackEventData(BinaryReader readFrom) : base(readFrom) {
            this.wrestlerIdentifier = readFrom.ReadInt32();
            this.attackId = readFrom.ReadString();
        }

        public StandardBumpAttack GetAttack(ReplayContext context) {
            // An empty id falls back to the wrestler's own bumpAttack. Both paths cast to
            // StandardBumpAttack, so the resolved attack must be of that type.
            if (string.IsNullOrEmpty(attackId)) {
                // no attack id means default which is classic
                Wrestler player = context.registry.Get<Wrestler>(wrestlerIdentifier);
                return (StandardBumpAttack)player.bumpAttack;
            } else {
                return (StandardBumpAttack)Attacks.instance.GetAttack(attackId);
            }
        }

        public override void Serialize(BinaryWriter writeTo) {
            base.Serialize(writeTo);
            writeTo.Write(wrestlerIdentifier);
            // BinaryWriter.Write(string) throws on null, so attackId must be set before this is
            // called.
            writeTo.Write(attackId);
        }

        public override string ToString() {
            return string.Format("[TriggerBumpAttackEventData: wrestlerIdentifier={0}, attackId={1}, base={2}]",
                wrestlerIdentifier,
                attackId,
                base.ToString());
        }
    }

        /// <summary>
        /// Records one bump by adding the other wrestler's id and the damage multiplier after the
        /// base fields, in the same order the reader constructor uses.
        /// </summary>
        public class TriggerBumpEventData : TriggerBumpAttackEventData {
            public int otherWrestlerIdentifier;
            public float damageMultiplier;
            public TriggerBumpEventData(RecordingContext context, Wrestler wrestler, IAttack attack, Wrestler otherWrestler, float damageMultiplier)
                : base(context, wrestler, attack.AttackId) {
                this.otherWrestlerIdentifier = context.registry.GetId(otherWrestler);
                this.damageMultiplier = damageMultiplier;
            }

            public TriggerBumpEventData(BinaryReader readFrom)
                : base(readFrom) {
                otherWrestlerIdentifier = readFrom.ReadInt32();
                damageMultiplier = readFrom.ReadSingle();
            }

            public override SerializedDataType DataType {
                get {
                    return GetSerializedDataType();
                }
            }

            public static SerializedDataType GetSerializedDataType() {
                return SerializedDataType.Bump;
            }

            public override void Serialize(BinaryWriter writeTo) {
                base.Serialize(writeTo);
                writeTo.Write(otherWrestlerIdentifier);
                writeTo.Write(damageMultiplier);
            }

            /// <summary>
            /// Looks up both wrestlers by their recorded ids and calls TriggerBump on the resolved
            /// attack with the stored multiplier.
            /// </summary>
            public override void Replay(ReplayContext context) {
                var wrestler = context.registry.Get<Wrestler>(wrestlerIdentifier);
                var otherWrestler = context.registry.Get<Wrestler>(otherWrestlerIdentifier);
                var attack = GetAttack(context);
                attack.TriggerBump(wrestler, otherWrestler, damageMultiplier);
            }

            public override string ToString() {
                return string.Format("[TriggerBumpEventData: otherWrestlerIdentifier={0}, damageMultiplier={1}, base={2}]",
                    otherWrestlerIdentifier, damageMultiplier, base.ToString());
            }
        }
}
