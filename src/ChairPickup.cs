/*
 * A pickup that makes the wrestler touching it perform the AutomatedAttack on the same object.
 * With mustLandOn set, the base class skips trigger checks. Instead, DoPostFling runs after a
 * fling and looks for a wrestler overlapping the pickup's circle. onComplete is passed to the
 * attack's completion callback, or called at once when no wrestler takes the pickup.
 */
using UnityEngine;
using System;

public class ChairPickup : Pickup, IPickup
{
	CircleCollider2D circleCollider;
	AutomatedAttack attack;
	void Awake()
	{
		attack = GetComponent<AutomatedAttack>();
		circleCollider = GetComponent<CircleCollider2D>();
        if(mustLandOn)
			GetComponent<CallOnPostFling>().onPostFling += DoPostFling;
	}

	public void DoPostFling(Action onComplete)
	{
		bool attacking = false;
		Match.instance.EachWrestler(true, w => {
			// Compares squared distance with the squared sum of radii. For radii of 30 and 20, the
			// centres must be closer than 50, which means a squared distance under 2500. A
			// wrestler whose other team is all dead is skipped.
			if (attacking ||
				!(Vector2.SqrMagnitude(w.position - (Vector2)transform.position) < MathEx.Square(circleCollider.radius + w.radius)) ||
			    w.otherTeam.AllDead)
			    return;

			CheckPickupWithWrestler(w, w2 => {
				attacking = true;
				PerformAttack(w, onComplete);
			});
		});

		if (!attacking)
		{
			onComplete();
		}
	}

	void PerformAttack(Wrestler w, Action onComplete)
	{
		w.DoAutomatedAttack(attack, null, Wrestler.DamageType.NonAttack, () =>
		                    {
			if (onComplete != null)
				onComplete();
		});
	}
	
	protected override void CheckPickup(Collider2D other)
	{
		CheckPickup(other, w => {
			PerformAttack(w, null);
		});
	}

	bool IPickup.DestroyBetweenRounds { get { return DestroyBetweenRounds; } }
}
