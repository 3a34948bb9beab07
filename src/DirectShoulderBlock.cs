/*
 * An automated charge attack that drives the attacker into one target, possibly several times.
 * Targeting prefers the nearest reachable opponent at least minSeparation away and falls back to
 * the nearest reachable one at any distance. The enactment is a state machine advanced by Update.
 * Approach pushes the attacker toward the approach point, Barge pushes with the actuate power once
 * within startBargeDistance, and a collision handler on the target applies damage. AwaitStop then
 * waits for everyone to settle and either approaches again or completes.
 */
using UnityEngine;

public class DirectShoulderBlock : AutomatedAttack {
    public float startBargeDistance = 0;
    public AudioSequence impactAudio;
    public float minSeparation = 2f;
    public int numBlocks = 1;

    public override bool IsUsableByBoss {
        get { return true; }
    }

    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        populate[0] = FindClosestTarget(attacker, w => {
            var dist = (w.position - attacker.position).magnitude;
            if (dist < minSeparation) return false;
            return attacker.CanAttack(w) && !w.dead
                && attacker.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask);
        });
        // This fallback runs when every reachable target is closer than minSeparation, so a near
        // opponent is still chosen rather than none.
        if (populate[0] == null)
            populate[0] = FindClosestTarget(attacker, w => attacker.CanAttack(w) && !w.dead
                && attacker.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask));
        numPopulated = 0;
        if (populate[0] != null) numPopulated = 1;
        return populate[0] != null;
    }

    public override AutomatedAttack.Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets,
	                                                Ability.Context abilityContext, System.Action onComplete)
    {
        DirectShoulderBlockEnactment ds = new DirectShoulderBlockEnactment(this, attacker, damageType, targets,
		                                                                   numTargets, abilityContext, onComplete);
        return ds;
    }

    public class DirectShoulderBlockEnactment : Enactment {
        protected Wrestler[] _targets;
        protected Wrestler.DamageType _damageType;
        protected int _numTargets;
        protected State _state; protected float _stateTime;
        protected System.Action _onComplete;
        protected DirectShoulderBlock _attack;
        protected bool _damageApplied;
        protected int _blockNum;

        protected enum State { Approach, Barge, AwaitStop, Complete }

        public DirectShoulderBlockEnactment(DirectShoulderBlock attack, Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets,
                                            int numTargets, Ability.Context abilityContext, System.Action onComplete) : base(attacker, abilityContext) {
            _targets = targets; _numTargets = numTargets; _onComplete = onComplete;
            _attack = attack;
            _damageType = damageType;
        }

        /// <summary>
        /// Virtual so a subclass can aim somewhere other than the first target's position.
        /// </summary>
        protected virtual Vector3 DetermineApproachPoint()
        {
            return _targets[0].position3;
        }

        public override bool Update() {
            _stateTime += Time.deltaTime;
            // A missing or dead target, or an abort, forces Complete before the switch, so cleanup
            // and onComplete run on this same frame.
            for (int i = 0; i < _numTargets; ++i) {
                if (!_targets[i] || _targets[i].dead || _aborted)
                    _state = State.Complete;
            }
            switch (_state) {
            case State.Approach: {
                    var vDelta = DetermineApproachPoint() - _attacker.position3;
                    float dist = vDelta.magnitude;
                    if (dist < _attack.startBargeDistance) {
                        _targets[0].onCollision += TargetCollision;
                        _state = State.Barge;
                        _damageApplied = false;
                    }
					// Multiplying by mass turns the configured power into an acceleration that is
					// the same for heavy and light wrestlers; the push is still applied on the
					// frame the state switches to Barge.
					_attacker.AddForce(vDelta.normalized * _attacker.moveApproachAccelerationPower * _attacker.mass);
                } break;
            case State.Barge:
                {
                    var vDelta = DetermineApproachPoint() - _attacker.position3;
					_attacker.AddForce(vDelta.normalized * _attacker.moveActuateAccelerationPower * _attacker.mass);
                    if (_damageApplied) _state = State.AwaitStop;
                } break;
            case State.AwaitStop:
                {
                    if (!AnyoneLeftMoving()) {
                        // Each hit increments _blockNum. With numBlocks 2, the first hit leaves 1,
                        // so the attacker approaches again; the second hit leaves 2, which
                        // completes the attack.
                        _state = _blockNum >= _attack.numBlocks ? State.Complete : State.Approach;
                    }
                } break;
            case State.Complete:
                {
                    // Unhooks the collision handler if the target still exists, then reports
                    // completion; returning false ends the enactment.
                    if (_targets[0]) _targets[0].onCollision -= TargetCollision;
                    if (_onComplete != null) _onComplete();
                    return false;
                }
            }
            return true;
        }

        void TargetCollision(Collision2D collision)
        {
            // Only a collision with the attacker's own rigidbody counts, and only once per barge.
            // Each block deals 1/numBlocks of the damage, so three blocks deal a third each, and
            // the direction passed runs from the target to the attacker.
            if (!_damageApplied && collision.rigidbody == _attacker.rigidbody) {
                WrestlerHealth.DamageMessage dmgMsg = WrestlerHealth.DamageMessage.GetFromPool();
                dmgMsg.Initialise(_attack, _attacker, _damageType, _blockNum, _attack.impactAudio, false, false,
                                      _abilityContext, _attacker.position3 - _targets[0].position3);
                _attacker.Hurt(_targets[0], dmgMsg, 1f / _attack.numBlocks);
                dmgMsg.ReturnToPool();
                _damageApplied = true;
                _blockNum++;
            }
        }
    }
}
