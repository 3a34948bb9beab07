/*
 * Grabs a target and flings it toward a point chosen by a subclass, as a physics-driven sequence
 * run one step per Update call. The attack class holds the tuning values. It also holds the
 * geometry test that decides whether a secondary point, such as a dummy wrestler or a corner, lies
 * usefully on the far side of the target. The enactment moves through a fixed state sequence:
 * approach, pull back, step aside, release, wait for the bounce, wait for everything to stop, then
 * complete. Throughout, it applies forces to both wrestlers and toggles the target's drag and the
 * pair's mutual collision. Subclasses supply GetFlingTarget and may override the trigger and
 * collision hooks.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// ==================== AUTOMATED ATTACKS ===================

/// <summary>
/// Attack in which the AI approaches a target, grabs the target and flings it away to bump into something.
/// Intended for flinging foes but can fling dummies or charmed allies as part of a combo.
/// </summary>
public abstract class PullSwingAttack : AutomatedAttack
{
    /// <summary>
    /// Approach ends when the attacker's distance to the approach point, minus its own radius,
    /// falls below this.
    /// </summary>
    public float startPullDistance;
    public AudioSequence impactAudio;
    public AudioSequence flingAudio;
    /// <summary>
    /// Distance from the fling target at which the attacker stops running alongside and steps out
    /// of the target's path.
    /// </summary>
    public float stepAsideDistance = 3;
    /// <summary>
    /// Extra space left between the two bodies' radii at the approach point.
    /// </summary>
    public float approachGap = 0.2f;
    
    public override bool IsUsableByBoss
    {
        get { return true; }
    }
        
    /// <summary>
    /// Fills slot 0 with FindClosestTarget's result and reports one target and success.
    /// </summary>
    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        populate[0] = FindClosestTarget(attacker, null);
        numPopulated = 1;

        return true;
    }
    
    
    /// <summary>
    /// Rejects wrestlers on the attacker's team and the target itself before the geometric test.
    /// </summary>
    protected bool IsSuitableDummy(Wrestler attacker, Wrestler target, Wrestler potentialSecondary)
    {
        if (attacker.team == potentialSecondary.team)
            return false;
        if (target == potentialSecondary)
            return false;

        return IsSuitableSecondaryTarget(attacker, target, potentialSecondary.transform);
    }

    /// <summary>
    /// Accepts at once if the target is farther from the attacker than the secondary is. Otherwise
    /// it drops a perpendicular from the attacker onto the line through target and secondary, and
    /// accepts only if that foot lies between them. Example: secondary (0,0), target (4,0),
    /// attacker (6,1). Squared distances are 5 and 37, so the first test fails. The foot is at
    /// (6,0), which is 36 from the secondary, over the line's 16, so the result is false.
    /// </summary>
    protected bool IsSuitableSecondaryTarget(Wrestler attacker, Wrestler target, Transform potentialSecondary)
    {
        if ((attacker.position - target.position).sqrMagnitude 
            > (attacker.position - (Vector2)potentialSecondary.transform.position).sqrMagnitude)
        {
            return true;
        }

        Vector3 line = target.position3 - potentialSecondary.transform.position;
        Vector3 line2 = attacker.position3 - potentialSecondary.transform.position;
        Vector3 projection = Vector3.Project(line2, line.normalized);
        Vector3 dummyReflected = potentialSecondary.transform.position + projection;
        if ((dummyReflected - target.position3).sqrMagnitude > line.sqrMagnitude)
            return false;

        if ((dummyReflected - potentialSecondary.transform.position).sqrMagnitude > line.sqrMagnitude)
            return false;

        return true;
    }



    [Serializable]
    public abstract class PullSwingEnactment : Enactment
    {
        protected Wrestler[] _targets;
        protected Wrestler.DamageType _damageType;
        protected int _numTargets;
        protected State _state;
        
        /// <summary>
        /// Starts at float.MaxValue and holds the previous frame's attacker-to-target distance, so
        /// StepAside can tell when the gap starts growing.
        /// </summary>
        protected float _lastDistance;
        protected float _lastSpeed;
        protected Vector2 _lastVelocity;
        protected float _stateTime;
        protected Action _onComplete;
        /// <summary>
        /// Unit direction from the target toward the fling target, fixed once when the pull begins.
        /// </summary>
        protected Vector2 _moveDirection;
        protected Vector3 _approachPoint;
        
        protected PullSwingAttack _attack;
        
        protected abstract Vector3 GetFlingTarget();

        /// <summary>
        /// States advance in declared order, except that AwaitCollision can jump straight to
        /// Complete, and an abort or a dead target forces Complete from any state.
        /// </summary>
        protected enum State
        {
            Approach,
            PullBack,
            StepAside, 
            Release,
            AwaitCollision,
            AwaitStop,
            Complete
        }
        
        public PullSwingEnactment(PullSwingAttack attack, Wrestler attacker, Wrestler.DamageType damageType,
                                  Wrestler[] targets,  int numTargets, Ability.Context abilityContext,
                                  Action onComplete)
            : base(attacker, abilityContext)
        {
            _targets = targets;
            _numTargets = numTargets;
            _lastDistance = float.MaxValue;
            _onComplete = onComplete;
            _attack = attack;
            _damageType = damageType;
        }
        

        /// <summary>
        /// A point past the target on the fling-target side, at both radii plus approachGap, so the
        /// attacker arrives between the target and where it will be flung.
        /// </summary>
        protected virtual Vector3 DetermineApproachPoint()
        {
            float requiredRadius = _targets[0].radius + _attacker.radius + _attack.approachGap;
            return _targets[0].position3 + (DetermineMoveDirection() * requiredRadius);
        }
        
        protected virtual Vector3 DetermineMoveDirection()
        {
            return (GetFlingTarget() - _targets[0].position3).normalized;
        }

        public override bool Update()
        {
            _stateTime += Time.deltaTime;
            // Checked before the switch, so an abort or a dead target runs the Complete branch in
            // this same frame, with drag restored first.
            if (_aborted || _targets[0].dead)
            {
                _targets[0].EnableDrag(true);
                _state = State.Complete;
            }

            switch (_state)
            {
                case State.Approach:
                    {
                        Vector3 diff = DetermineApproachPoint() - _attacker.position3;
                        float distance = diff.magnitude;
                        // On reaching the approach point, the pair's collision is disabled and the
                        // target's drag is turned off. The fling direction is fixed, and the
                        // target's trigger and collision events are hooked for subclasses.
                        if (distance - _attacker.radius < _attack.startPullDistance)
                        {
                            _state = State.PullBack;
                            Physics2D.IgnoreCollision(_attacker.physicsCollider, _targets[0].physicsCollider);
                            _stateTime = 0;
                            _attack.flingAudio.Play(_attacker);

                            _lastSpeed = 0;
                            _targets[0].EnableDrag(false);

                            _moveDirection = DetermineMoveDirection();
                            _targets[0].onTrigger += TargetTrigger;
                            _targets[0].onCollision += TargetCollision;
                        }

                        // The force is scaled by mass, giving the same acceleration for any
                        // wrestler, and it is still applied on the frame the pull starts.
                        _attacker.AddForce(diff.normalized * _attacker.moveApproachAccelerationPower * _attacker.mass);
                        _lastDistance = distance;
                        break;
                    }

                case State.PullBack:
                    {
                        Vector3 diff = _targets[0].position3 - _attacker.position3;
                        float distance = diff.magnitude;

                        // Both bodies are pushed along the fling direction until the target comes
                        // within stepAsideDistance of the fling target.
                        _targets[0].AddForceAtPosition(_moveDirection * _attacker.pullForce, _targets[0].position3);
                        _attacker.AddForce(_moveDirection * _attacker.moveActuateAccelerationPower * _attacker.mass);

                        float speed = _targets[0].velocity.magnitude;
                        Vector3 dist = _targets[0].position3 - GetFlingTarget();
                        float distanceToCorner = dist.magnitude;
                        if (distanceToCorner < _attack.stepAsideDistance)
                            _state = State.StepAside;

                        _lastDistance = distance;
                        _lastSpeed = speed;
                        break;
                    }

                case State.StepAside:
                    {
                        Vector3 diff = _targets[0].position3 - _attacker.position3;
                        float distance = diff.magnitude;

                        _targets[0].AddForceAtPosition(_moveDirection * _attacker.pullForce, _targets[0].position3);

                        // Rotates the fling direction 90 degrees, (x, y) to (y, -x), and pushes
                        // the attacker sideways out of the target's path.
                        Vector2 stepAsideDirection = new Vector2(_moveDirection.y, -_moveDirection.x) * 
                                                _attacker.moveActuateAccelerationPower * _attacker.mass;
                        _attacker.AddForce(stepAsideDirection);

                        Vector3 projection = Vector3.Project(_attacker.velocity, _moveDirection);
                        // True unless the attacker's velocity along the fling direction opposes it
                        // by more than half a unit. Example: a projection of 3 along it gives 16 >
                        // 9, so a braking force of 3 times brake power times mass is applied
                        // against the direction.
                        if ((projection + (Vector3)_moveDirection).sqrMagnitude > projection.sqrMagnitude)
                        {
                            Vector2 braking = -_moveDirection * _attacker.moveActuateBrakePower * projection.magnitude * _attacker.mass;
                            _attacker.AddForce(braking);
                        }

                        // A growing gap means the target has passed the attacker, which marks the
                        // release point.
                        if (distance > _lastDistance)
                        {
                            _state = State.Release;
                        }
                        _lastDistance = distance;
                        break;
                    }

                case State.Release:
                    // Release lasts a single frame and only seeds _lastVelocity for the bounce
                    // test.
                    _state = State.AwaitCollision;
                    _lastVelocity = _targets[0].velocity;
                    break;

                case State.AwaitCollision:
                    // Continue to accelerate towards release direction.
                    _targets[0].AddForce(_moveDirection * _attacker.pullForce);
                    
                    if (!AnyoneLeftMoving())
                    {
                        _targets[0].EnableDrag(true);
                        _state = State.Complete;
                    }
                    else
                    {
                        _targets[0].EnableDrag(true);

                        // A negative dot product between the last and current velocity means the
                        // target has reversed direction, taken as the bounce; the pair's collision
                        // is switched back on at that point.
                        float impact = Vector3.Dot(_lastVelocity, _targets[0].velocity);
                        if (impact < 0 || _targets[0].dead)
                        {
                            Physics2D.IgnoreCollision(_attacker.physicsCollider, _targets[0].physicsCollider, false);
                            _state = State.AwaitStop;
                        }
                    }

                    _lastVelocity = _targets[0].velocity;
                    break;

                case State.AwaitStop:
                    if (!AnyoneLeftMoving())
                    {
                        _state = State.Complete;
                    }
                    break;

                case State.Complete:
                    // Restores collision, removes the handlers and calls onComplete; returning
                    // false ends the enactment.
                    Physics2D.IgnoreCollision(_attacker.physicsCollider, _targets[0].physicsCollider, false);
                    _targets[0].onTrigger -= TargetTrigger;
                    _targets[0].onCollision -= TargetCollision;
                    if (_onComplete != null)
                        _onComplete();
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Hooks for subclasses, attached to the target's events only from the start of the pull
        /// until Complete.
        /// </summary>
        protected virtual void TargetTrigger(Collider2D other)
        {
        }
        
        protected virtual void TargetCollision(Collision2D other)
        {
        }
    }
}
