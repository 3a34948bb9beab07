/*
 * Base for abilities whose special attack depends on a countdown charge. Its sealed
 * InitialiseDerived hooks charge handling to the wrestler's fling and collision events, then
 * passes control to the subclass's InitialiseCountdown for the ability-specific context.
 */
using UnityEngine;

public abstract class CountdownAbility : Ability {

    #region exposed to rulebook editor

    public BumpAttack bumpAttack;
    public ParticleSystem activatedParticles;
    public int countdown = 3;
    public bool showCalloutOnActivated = true;
    public ChargeType chargeType;
    public abstract Vector2 GetFlingVector (Wrestler attacker);
    public abstract Context InitialiseCountdown (Wrestler wrestler);
    #endregion

    public enum ChargeType
    {
        OnTurn,
        OnBump
    }

    protected CountdownAbility()
    {
    }

    public override bool IsCountdownAbility ()
    {
        return true;
    }

    public virtual bool IsAerial ()
    {
        return false;
    }

    protected sealed override Context InitialiseDerived (Wrestler wrestler)
    {
        // After a countdown fling the charge is reset to chargeTime; after other flings an OnTurn
        // ability lowers the charge through ReduceCharge.
        wrestler.onFlingEnd += delegate(Wrestler w) {
            if (wrestler.lastFlingWasCountdown) {
                wrestler.SetCharge (wrestler.chargeTime);
            } else if (chargeType == ChargeType.OnTurn) {
                wrestler.ReduceCharge ();
            }
        };
        if (chargeType == ChargeType.OnBump) {
            // For OnBump, ReduceCharge runs once for each other wrestler that EachOtherWrestler
            // reports in the collision.
            wrestler.onCollision += delegate(Collision2D c) {
                wrestler.EachOtherWrestler (c, delegate(Wrestler w) {
                    wrestler.ReduceCharge ();
                });
            };
        }
        return InitialiseCountdown (wrestler);
    }

    public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        // OnBump holders score +1 as a teammate's target and -1 as an opponent's; OnTurn holders
        // score 0.
        if (chargeType == ChargeType.OnBump) {
            return target.team == attacker.team ? 1 : -1;
        }
        return 0;
    }
}
