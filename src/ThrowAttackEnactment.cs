using System;
using UnityEngine;

public partial class ThrowAttack
{
	/// <summary>
	/// The attacker swings round the target and lands; after a pause the target is swung round the
	/// attacker, released towards the eventual target and thrown there, hurting both on impact.
	/// </summary>
	public partial class ThrowAttackEnactment
	{
		public ThrowAttackEnactment(ThrowAttack attack, Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets,
			Ability.Context abilityContext, Action onComplete) : base(attacker, abilityContext)
		{
			_attack = attack;
			_damageType = damageType;
			_targets = targets;
			_numTargets = numTargets;
			_onComplete = onComplete;

			Wrestler target = targets[0];
			attacker.velocity = (target.position - attacker.position).normalized * attack.swingVelocity;
			attack.swingAnimationAttacker.Perform(attacker, target, 360f, null, 0, true, Caught, () =>
				EventUtils.CallAfter(attack.delayAfterAttackerLanding, false, () => Throw(target)));
		}

		void Throw(Wrestler target)
		{
			PreThrow();
			Wrestler eventualTarget;
			Vector2 eventualPos = SelectEventualTarget(_targets, out eventualTarget);
			target.velocity = (target.position - _attacker.position).normalized * _attack.swingVelocity;
			_attack.swingAnimationDefender.Perform(target, _attacker, 360f, () => eventualPos - target.position, 0, RestoreLayers, Caught, () =>
				_attack.defenderThrow.Perform(target, eventualTarget, eventualPos,
					RestoreLayers ? PointToPointAnimation.LayerRestorationType.Default : PointToPointAnimation.LayerRestorationType.None,
					() => Impact(target, eventualTarget),
					() => OnComplete(() => {
						complete = true;
						if (_onComplete != null)
						{
							_onComplete();
						}
					})));
		}

		/// <summary>
		/// A wrestler caught in either swing is hurt if the attacker can attack it; the swing then throws it aside.
		/// </summary>
		void Caught(Wrestler caught)
		{
			WrestlerHealth.DamageMessage.Hurt(_attack, _attacker, caught, 1f, _damageType, 0, _attack.impactAudio, false, false, _abilityContext, null);
		}

		void Impact(Wrestler target, Wrestler eventualTarget)
		{
			if (_damageApplied)
			{
				return;
			}
			_damageApplied = true;
			WrestlerHealth.DamageMessage.Hurt(_attack, _attacker, target, 1f, _damageType, 0, _attack.impactAudio, false, false, _abilityContext, null);
			if (eventualTarget)
			{
				WrestlerHealth.DamageMessage.Hurt(_attack, _attacker, eventualTarget, 1f, _damageType, 0, _attack.impactAudio, false, false, _abilityContext,
					eventualTarget.position3 - target.position3);
			}
		}
	}
}
