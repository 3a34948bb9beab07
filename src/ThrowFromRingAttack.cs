/*
 * Variant of the throw that sends the target out of the ring. It aims at a random offscreen point
 * beyond the ropes, skips layer restoration, and moves the target to LayerDisposal before the
 * throw. On completion the target is sent out of the ring and animated under the ropes. The
 * automated-attack end is registered only after that animation finishes, pairing with the start
 * registered in the constructor.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class ThrowFromRingAttack : ThrowAttack
{
	public PointToPointAnimation underRopesAnimation;

	public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets, Ability.Context abilityContext,  
         Action onComplete)
	{
		var e = new ThrowFromRingAttackEnactment(this, attacker, damageType, targets, numTargets, abilityContext, onComplete);
		
		return e;
	}

	public class ThrowFromRingAttackEnactment : ThrowAttackEnactment
	{
		private ThrowFromRingAttack _throwFromRingAttackAttack;

		public ThrowFromRingAttackEnactment(ThrowFromRingAttack attack, Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets, int numTargets, Ability.Context abilityContext,  
            Action onComplete) : 
			base(attack, attacker, damageType, targets, numTargets, abilityContext, onComplete)
		{
			_throwFromRingAttackAttack = attack;

			Match.instance.RegisterAutomatedAttackStart(attacker);
		}

		protected override Vector2 SelectEventualTarget(Wrestler[] targets, out Wrestler eventualTargetWrestler)
		{
			eventualTargetWrestler = null;
			// No target wrestler here, so the throw lands nowhere near another fighter.
			return Arena.instance.RandomOffscreenBeyondRopes();
		}

		protected override void OnComplete(Action onComplete)
		{
			// Keeps the target's x and places it one radius beyond the left under-ropes marker in
			// y.
			Vector2 underRopesTargetPos = new Vector2(_targets[0].position.x, Arena.instance.underRopesLeft.transform.position.y + _targets[0].radius);

			_targets[0].SendOutOfRing();

			_throwFromRingAttackAttack.underRopesAnimation.Perform(_targets[0], null, 
															underRopesTargetPos, 
														    PointToPointAnimation.LayerRestorationType.None, 
															delegate { }, 
															delegate { onComplete();
                                                                       // The caller's callback and the end registration
                                                                       // wait for the under-ropes animation's final
                                                                       // callback.
                                                                       Match.instance.RegisterAutomatedAttackEnd(_attacker); });
		}

		protected override bool RestoreLayers
		{
			get { return false; }
		}

		protected override void PreThrow()
		{
			_targets[0].SetLayer(LayerUtils.LayerDisposal);
		}
	}
}
