/*
 * Lets a teammate boost the active wrestler as it passes by. Each holder gets a child trigger
 * circle of its own radius. When the active wrestler of the same team enters it, bump abilities
 * fire both ways. If the per-turn cap, the speed limit, the animation lock and the ring check
 * allow it, the active wrestler is boosted and TriggerSlingshot plays effects and records a replay
 * event. Per-holder turn state lives in SlingshotContext, which every active-wrestler change
 * resets. That change also schedules ignoring physics collisions between the active wrestler and
 * teammates holding this ability, so it slides through them. Replays read the two recorded ids and
 * call TriggerSlingshot again.
 */
using System.IO;
using UnityEngine;

public class Slingshot : Ability {
    /// <summary>
    /// Passed to Boost on the active wrestler, and also part of the AI desirability estimate.
    /// </summary>
    public float boostFactor = 1.2f;
    public ParticleSystem boostedParticlePrefab;
    public ParticleSystem passiveParticlePrefab;
    public ParticleSystem particlePrefab;
    /// <summary>
    /// Counted per holder, since each holder has its own SlingshotContext.
    /// </summary>
    public int maxBoostsPerTurn = 5;
    public AudioSequence slingshotAudioSequence;

    private ParticleCache _boostedParticleCache;
    private ParticleCache _particleCache;
    /// <summary>
    /// Squared once at setup so the trigger handler can compare it with sqrMagnitude.
    /// </summary>
    public float maxSpeed;

    public string puckAnimation = "Slingshot";

    public override AbilityType AbilityType => AbilityType.Slingshot;

    public class SlingshotContext : DerivedContext<Slingshot>
    {
        /// <summary>
        /// Reset to 0 at each active-wrestler change and raised only when a boost succeeds, so it
        /// never passes maxBoostsPerTurn.
        /// </summary>
        public int numBoosts = 0;

        // fling boost animaiton of player has started.
        // after fling boost trigger, the player can only get fling boosted after the animation has completed.
        public bool animating = false;

        public SlingshotContext(Slingshot ability, Wrestler abilityHolder) : base(ability, abilityHolder){
            
        }
    }

    protected override Ability.Context InitialiseDerived(Wrestler wrestler) {
        SlingshotContext context = new SlingshotContext(this, wrestler);
        _particleCache = ParticleCache.CacheForPrefab(particlePrefab);
        _boostedParticleCache = ParticleCache.CacheForPrefab(boostedParticlePrefab);
        
        if (passiveParticlePrefab) {
            var passiveParticleCache = ParticleCache.CacheForPrefab(passiveParticlePrefab);
            ActivateParticleOnWrestlerActivation(
                wrestler, passiveParticleCache, boostAttack: false, activateForTeammates: true, activateForEnemies: false
            );
        }

        // Computed once, outside the handler, and captured by the closure.
        var maxSpeedSq = this.maxSpeed * this.maxSpeed;
        var trigger = GameObjectUtils.InstantiateWithComponent<CallOnTriggerEnter2D>("SlingshotTrigger", wrestler.transform, typeof(CircleCollider2D));
        var collider = trigger.GetComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = wrestler.radius;
        trigger.onTriggerEnter2D += (Collider2D col) => {
            // Nothing happens for a dead holder, or when there is no match or no active wrestler.
            if(wrestler.dead || !Match.instance || !Match.instance.activeWrestler) return;
            var o = Match.instance.activeWrestler;
            // Other triggers are ignored. So are colliders not on the active wrestler's rigidbody
            // and active wrestlers from the other team.
            if(col.isTrigger || col.GetComponent<Rigidbody2D>() != o.rigidbody || o.team != wrestler.team) {
                return;
            }
            // Bump abilities fire on every contact, before the boost limits are checked.
            wrestler.TriggerBumpAbilities(o);
            o.TriggerBumpAbilities(wrestler);
            // With maxBoostsPerTurn 5, the sixth contact in a turn still triggers bumps but gives
            // no boost.
            if(context.numBoosts >= maxBoostsPerTurn || o.velocity.sqrMagnitude > maxSpeedSq) return;
            
            if (context.animating || wrestler.IsOutOfRing){
                return;
            }
            // The count and effects only advance when Boost reports success.
            if(o.Boost(boostFactor)) {
                context.numBoosts++;
                this.TriggerSlingshot(context, wrestler, o);
            }
        };
        // Every holder registers its own handler, so each resets its own counter.
        Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
            // reset the token counter at the beginning of turn
            context.numBoosts = 0;
            // ignore collision between the active wrestler and teammates that can boost it
            if (!newActive.MustSkipGo() && !wrestler.MustSkipGo()) {
                wrestler.team.EachWrestler(true, (Wrestler w1) => {
                    wrestler.team.EachWrestler(true, (Wrestler w2) => {
                        if (w1.GetInstanceID() <= w2.GetInstanceID()) return; // avoid duplicating pair
                        // Only pairs where one wrestler is active and the other holds a Slingshot
                        // have collisions ignored.
                        var a = w1.def.FindAbilityByType(AbilityType.Slingshot) != null;
                        var b = w2.def.FindAbilityByType(AbilityType.Slingshot) != null;
                        if ((w1.isActive && b) || (w2.isActive && a)) {
                            // The delayed callback checks again that both wrestlers and colliders
                            // still exist, since either may be destroyed in the 0.1 seconds.
                            EventUtils.CallAfter(0.1f, true, () => {
                                if (w1 && w2 && w1.physicsCollider && w2.physicsCollider) {
                                    Physics2D.IgnoreCollision(w1.physicsCollider, w2.physicsCollider);
                                }
                            });
                        }
                    });
                });
                // A speech bubble appears only when a teammate, not the holder itself, becomes
                // active.
                if (newActive.team == wrestler.team && newActive != wrestler) {
                    Arena.instance.speechBubbleController.SpawnSpeechBubble(wrestler, this.def);
                }
            }
        };
        return context;
    }

    /// <summary>
    /// Sets animating until the puck animation ends, so this holder cannot boost again during it.
    /// When the boost that reached the cap finishes, collisions between the active wrestler and its
    /// team are restored, so it stops passing through them.
    /// </summary>
    public void TriggerSlingshot(SlingshotContext context, Wrestler wrestler, Wrestler activeWrestler){
        Match.instance.replayController.IfRecording(recordingContext => new SlingshotEventData(recordingContext, wrestler, activeWrestler));
        context.animating = true;
        wrestler.puck.PlayAnimation(puckAnimation, true, () => {
            context.animating = false;
            if (context.numBoosts == maxBoostsPerTurn) {
                activeWrestler.team.EachWrestler(true, (Wrestler w) => {
                    Physics2D.IgnoreCollision(activeWrestler.physicsCollider, w.physicsCollider, false);
                });
            }
        });
        // The boosted particle is parented to the active wrestler so it follows it. The plain
        // particle stays where the holder was.
        var p = this._boostedParticleCache.Spawn(activeWrestler.position3, Quaternion.identity);
        p.gameObject.transform.SetParent(activeWrestler.transform, true);
        // Applies damageMultiplier to the active wrestler's in-progress bump damage on each
        // successful boost.
        activeWrestler.AdjustInProgressBumpDamage(this.damageMultiplier);
        this._particleCache.Spawn(wrestler.position3, Quaternion.identity);

        if(slingshotAudioSequence) {
            slingshotAudioSequence.Play(wrestler);
        }
    }

    /// <summary>
    /// Writes the two wrestler ids after the base fields. Serialize and the BinaryReader
    /// constructor must keep the same order.
    /// </summary>
    public class SlingshotEventData : RecordedTurn.EventData {
        public int wrestlerIdentifier;
        public int activeWrestlerIdentifier;
        public SlingshotEventData(RecordingContext context, Wrestler wrestler, Wrestler activeWrestler) : base(context) {
            this.wrestlerIdentifier = context.registry.GetId(wrestler);
            this.activeWrestlerIdentifier = context.registry.GetId(activeWrestler);
        }
        public SlingshotEventData(BinaryReader readFrom) : base(readFrom) {
            this.wrestlerIdentifier = readFrom.ReadInt32();
            this.activeWrestlerIdentifier = readFrom.ReadInt32();
        }

        public override SerializedDataType DataType => GetSerializedDataType();

        public static SerializedDataType GetSerializedDataType() {
            return SerializedDataType.TriggerSlingshot;
        }

        public override void Serialize(BinaryWriter writeTo) {
            base.Serialize(writeTo);
            writeTo.Write(wrestlerIdentifier);
            writeTo.Write(activeWrestlerIdentifier);
        }

        /// <summary>
        /// Calls TriggerSlingshot directly, without the trigger checks or Boost, so only the
        /// effects and state of the boost are replayed.
        /// </summary>
        public override void Replay(ReplayContext context){
            var w1 = context.registry.Get<Wrestler>(this.wrestlerIdentifier);
            var w2 = context.registry.Get<Wrestler>(this.activeWrestlerIdentifier);
            var c = (SlingshotContext) w1.GetAbilityContext(AbilityType.Slingshot);
            c.derivedAbility.TriggerSlingshot(c, w1, w2);
        }

        public override string ToString() {
            return $"[SlingshotEventData: wrestlerIdentifier={this.wrestlerIdentifier}, activeWrestlerIdentifier={this.activeWrestlerIdentifier}, base={base.ToString()}]";
        }
    }

    public override float GetTargetDesirabilityAdjustment(Wrestler attacker, Wrestler target) {
        return 0;
    }

    /// <summary>
    /// Only teammates get a bonus. With damageMultiplier 1.5 and boostFactor 1.2, it is 0.5 × 1.2 ×
    /// 3 = 1.8.
    /// </summary>
    public override float GetTargetAbilityHolderDesirabilityAdjustment(Wrestler attacker, Wrestler target) {
        if (attacker.team != target.team) {
            return 0;
        } else {
            const int ballparkNumTurns = 3;
            return (this.damageMultiplier - 1) * this.boostFactor * ballparkNumTurns;
            
        }
    }
}
