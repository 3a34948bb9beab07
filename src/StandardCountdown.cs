/*
 * Adds no behaviour of its own: aiming uses the wrestler's standard bump-attack fling search. AI
 * scoring adds the extra damage the multiplier brings against enemies while the countdown is in
 * use. With damageMultiplier 1.5 and attack 10, that is 5.
 */
using UnityEngine;

public class StandardCountdown : CountdownAbility {
    public override AbilityType AbilityType => AbilityType.StandardCountdown;
    public override Context InitialiseCountdown(Wrestler wrestler) {
        return new StandardCountdownContext(this, wrestler);
    }

    
    public override Vector2 GetFlingVector(Wrestler attacker) {
        return attacker.FindFlingVectorForBumpAttack();
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
        if (target.team == attacker.team || !attacker.usingCountdown) {
            return 0;
        } else {
            return (damageMultiplier - 1) * attacker.attack;
        }
    }

    public class StandardCountdownContext : DerivedContext<StandardCountdown> {
        public StandardCountdownContext(StandardCountdown ability, Wrestler abilityHolder) : base(ability, abilityHolder){}
    }
}
