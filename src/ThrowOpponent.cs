/*
 * Picks up the closest reachable opponent and throws it. A Stateless state machine runs the
 * sequence from Approaching to Throwing, then Thrown, then Done. Each Update aborts if a target is
 * missing or dead, advances the machine, and reports running until Done. During the throw the
 * target's puck is parented to the attacker's animation. On release, its velocity comes from the
 * last frame's movement of that puck. While thrown, every collision the target reports hurts it,
 * until the match reaches stasis. On Done the callback is invoked once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween;
using Stateless;

/// <summary>
/// Picks up nearest player to attacking wrestler and throws them.
/// </summary>
public class ThrowOpponent : AutomatedAttack
{
	public float startThrowDistance;
    public AudioSequence impactAudio;
    public AudioSequence throwStartAudio;
    public AudioSequence throwReleaseAudio;
	public float minSeparation = 2;
	public string               animationStateName = "BossThrowPlayer";
	public float throwStrengthMultiplier = 2f;
	public float damageMultiplier = 0.8f;

    public override bool IsUsableByBoss
    {
        get { return true;}
    }
    

	public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
	{
		// Prefers a live, attackable, reachable wrestler at least minSeparation away. If there is
		// none, it tries again without the distance rule. populate needs at least one slot.
		populate[0] = FindClosestTarget(attacker,
			(Wrestler w) => (w.position - attacker.position).magnitude >= minSeparation && attacker.CanAttack(w) && !w.dead && attacker.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask));
		if (populate[0] == null)
		{
			populate[0] = FindClosestTarget(attacker,
				(Wrestler w) => attacker.CanAttack(w) && !w.dead && attacker.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask));
		}
		numPopulated = 0;
		if (populate[0] != null)
		{
			numPopulated = 1;
		}
		// The Wrestler converts to bool here, so this is true only when a target was found.
		return populate[0];
	}

	public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets, Ability.Context abilityContext,
		Action onComplete)
	{
		var e = new ThrowOpponentEnactment(this, attacker, damageType, targets, numTargets, abilityContext, onComplete);

		return e;
	}

	public class ThrowOpponentEnactment : Enactment
	{
		protected Wrestler[]         _targets;
		protected Wrestler.DamageType _damageType;
		protected int                _numTargets;
		protected Vector2            _thisPosition;
		protected Vector2            _lastPosition;
		protected Action             _onComplete;
		protected ThrowOpponent               _attack;
		protected bool               _damageApplied;

		public enum FSMState
		{
			Approaching,
			Throwing,
			Thrown,
			Done,
		};

		public enum FSMTrigger
		{
			Abort,
			ReachedTarget,
			Release,
			StasisReached,
		};

		/// <summary>
		/// Plain enum comparers for the state machine: equal by value, hashed by underlying
		/// integer.
		/// </summary>
		private class StateEqualityComparer : IEqualityComparer<FSMState>
		{
			public static readonly StateEqualityComparer instance = new StateEqualityComparer();

			public bool Equals(FSMState x, FSMState y)
			{
				return x == y;
			}

			public int GetHashCode(FSMState obj)
			{
				return (int)obj;
			}
		};

		private class TriggerEqualityComparer : IEqualityComparer<FSMTrigger>
		{
			public static readonly TriggerEqualityComparer instance = new TriggerEqualityComparer();

			public bool Equals(FSMTrigger x, FSMTrigger y)
			{
				return x == y;
			}

			public int GetHashCode(FSMTrigger obj)
			{
				return (int)obj;
			}
		};

		private StateMachine<FSMState, FSMTrigger> _throwStateMachine;

		public ThrowOpponentEnactment(ThrowOpponent attack, Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets, Ability.Context abilityContext,  
            Action onComplete) : base(attacker, abilityContext)
		{
			_targets = targets;
			_numTargets = numTargets;
			_onComplete = onComplete;
			_attack = attack;
			_damageType = damageType;

			_throwStateMachine = new StateMachine<FSMState, FSMTrigger>(FSMState.Approaching, StateEqualityComparer.instance, TriggerEqualityComparer.instance);

			_throwStateMachine.Configure(FSMState.Approaching).OnUpdate(delegate
			{
				Vector2 vector = (Vector2)this.DetermineApproachPoint() - _attacker.position;
				// Enters Throwing once the gap is under startThrowDistance plus both radii. For
				// example, a distance of 1 with radii of 0.5 each gives a threshold of 2. Force is
				// still applied on the same update after firing.
				if (vector.magnitude < this._attack.startThrowDistance + this._attacker.radius + this._targets[0].radius)
				{
					this._throwStateMachine.Fire(FSMTrigger.ReachedTarget);
				}
				this._attacker.AddForce(vector.normalized * this._attacker.moveApproachAccelerationPower * this._attacker.mass, ForceMode2D.Force);
			}).Permit(FSMTrigger.ReachedTarget, FSMState.Throwing).Permit(FSMTrigger.Abort, FSMState.Done);
			_throwStateMachine.Configure(FSMState.Throwing).OnEntry(delegate (StateMachine<FSMState, FSMTrigger>.Transition t)
			{
				if (attack.throwStartAudio)
				{
					attack.throwStartAudio.Play(attacker);
				}
				// Snaps the attacker so the two wrestlers just touch, along their current line,
				// before the animation takes over.
				_attacker.SetPosition(_targets[0].position3 + (_attacker.position3 - _targets[0].position3).normalized * (_attacker.radius + _targets[0].radius));
				_attacker.velocity = Vector2.zero;
				_targets[0].velocity = Vector2.zero;
				_targets[0].puck.PlayIdle(false);
				// Reparenting with world position kept lets the attacker's throw animation carry
				// the target. The animation's callback fires Release.
				_targets[0].puck.transform.SetParent(_attacker.puck.twodee.transform, true);
				_attacker.puck.ThrowChildWrestler(this._attack.animationStateName, delegate
				{
					this._throwStateMachine.Fire(FSMTrigger.Release);
				});
			}).OnUpdate(delegate
			{
				_lastPosition = this._thisPosition;
				// Keeps the last two positions of the carried puck so the exit step can derive a
				// release velocity.
				this._thisPosition = _targets[0].puck.twodee.transform.position;
			}).OnExit(delegate
			{
				// The exit also runs when Abort leaves Throwing, so a destroyed target must be
				// skipped.
				if (!_targets[0])
				{
					return;
				}
				_targets[0].SetPosition(_targets[0].puck.transform.position);
				_targets[0].puck.transform.SetParent(_targets[0].transform, true);
				_targets[0].puck.transform.localPosition = Vector3.zero;
				// Frame displacement scaled to a velocity. A displacement of 0.05 over 0.02
				// seconds with a multiplier of 2 gives 5 units per second.
				_targets[0].velocity = (this._thisPosition - this._lastPosition) * this._attack.throwStrengthMultiplier / Time.deltaTime;
			}).Permit(FSMTrigger.Release, FSMState.Thrown).Permit(FSMTrigger.Abort, FSMState.Done);
			_throwStateMachine.Configure(FSMState.Thrown).OnEntry(delegate (StateMachine<FSMState, FSMTrigger>.Transition t)
			{
				if (attack.throwReleaseAudio)
				{
					attack.throwReleaseAudio.Play(attacker);
				}
				// The handler is subscribed only while thrown and removed on entering Done.
				_targets[0].onCollision += this.TargetCollision;
				this._damageApplied = false;
				HOTween.To(_targets[0].puck.transform, 0.3f, new TweenParms().Prop("rotation", Quaternion.identity).Ease(EaseType.EaseOutCubic));
				// Done is reached only when the match reports stasis, or on Abort.
				Match.instance.OnStasisReached(delegate
				{
					this._throwStateMachine.Fire(FSMTrigger.StasisReached);
				});
			}).Permit(FSMTrigger.StasisReached, FSMState.Done).Permit(FSMTrigger.Abort, FSMState.Done);
			// Done ignores repeated Abort, StasisReached and Release, so late animation or stasis
			// callbacks and repeated aborts from Update do not throw.
			_throwStateMachine.Configure(FSMState.Done).Ignore(FSMTrigger.Abort).Ignore(FSMTrigger.StasisReached).Ignore(FSMTrigger.Release).OnEntry(delegate
			{
				if (_targets[0])
				{
					_targets[0].puck.PlayIdle(true);
					_targets[0].onCollision -= this.TargetCollision;
				}
				if (_onComplete != null)
				{
					_onComplete();
					// Clearing the callback makes sure it runs at most once.
					_onComplete = null;
				}
			});
		}

		/// <summary>
		/// Approach target hook; by default the target's current position.
		/// </summary>
		protected virtual Vector3 DetermineApproachPoint()
		{
			return _targets[0].position3;
		}

		public override void Abort()
		{
			_throwStateMachine.Fire(FSMTrigger.Abort);
		}

		public override bool Update()
		{		
			// Abort if any of targets have gone.
			for (int i = 0; i < _numTargets; i++)
			{
				// Firing Abort here moves any earlier state to Done; the machine is still updated
				// afterwards.
				if (!_targets[i] || _targets[i].dead)
				{
					_throwStateMachine.Fire(FSMTrigger.Abort);
				}
			}

			_throwStateMachine.Update();

			// Returns false once Done is reached, ending the enactment.
			return !(_throwStateMachine.State == FSMState.Done);
		}


		/// <summary>
		/// Each collision the thrown target reports applies damage, scaled by the attack's
		/// damageMultiplier, using a message taken from the pool and returned.
		/// </summary>
		private void TargetCollision(Collision2D collision)
		{
			WrestlerHealth.DamageMessage dms = WrestlerHealth.DamageMessage.GetFromPool();
			dms.Initialise(_attack, _attacker, _damageType, 0, _attack.impactAudio, false, false, _abilityContext, null);
			_attacker.Hurt(_targets[0], dms, _attack.damageMultiplier);
			dms.ReturnToPool();
		}
	}
}
