/*
 * Throws a target wrestler along a swing path. FindBestTargets chooses no targets, and Enact only
 * builds a ThrowAttackEnactment. The enactment holds the throw state and offers virtual hooks for
 * subclasses: OnComplete, RestoreLayers, PreThrow and SelectEventualTarget.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Takes a player on a circular path before flinging at another player.
/// </summary>
public partial class ThrowAttack : AutomatedAttack
{
	public AudioSequence impactAudio;
	public SwingAnimation           swingAnimationAttacker;
	public SwingAnimation swingAnimationDefender;
	public PointToPointAnimation defenderThrow;
	public float swingVelocity = 100;
	public float delayAfterAttackerLanding = 0.5f;

	public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
	{
		numPopulated = 0;
		// Succeeds with zero targets populated.
		return true;
	}

	public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets, Ability.Context abilityContext,
		Action onComplete)
	{
		var e = new ThrowAttackEnactment(this, attacker, damageType, targets, numTargets, abilityContext, onComplete);

		return e;
	}

	public partial class ThrowAttackEnactment : Enactment
	{
		protected Wrestler[]         _targets;
		protected Wrestler.DamageType _damageType;
		protected int                _numTargets;
		protected Vector2            lastPos, prevPos;
		protected Action _onComplete;
		protected ThrowAttack               _attack;
		protected bool               _damageApplied;
		protected bool complete;

		public override void Abort()
		{
		}

		public override bool Update()
		{
			// Runs until the complete flag is set.
			return !complete;
		}

		protected virtual void OnComplete(Action onComplete)
		{
			// Default hook only calls the callback. Subclasses can wrap or delay it.
			onComplete();
		}

		protected virtual bool RestoreLayers
		{
			get { return true; }
		}

		protected virtual void PreThrow()
		{		
		}

		protected virtual Vector2 SelectEventualTarget(Wrestler[] targets, out Wrestler eventualTargetWrestler)
		{
			// Picks another wrestler on the first target's team that the attacker can attack, so
			// targets must hold at least one entry.
			eventualTargetWrestler = targets[0].team.AnyWrestler(true, (Wrestler w) => w != targets[0] && _attacker.CanAttack(w));
			if (eventualTargetWrestler)
			{
				return eventualTargetWrestler.position;
			}
			else
			{
				// With no such wrestler, a random turnbuckle position is used, and
				// eventualTargetWrestler stays null or false.
				return Arena.instance.turnbuckles.RandomElement().transform.position;
			}
		}
	}
}
