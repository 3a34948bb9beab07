/*
 * Changes damage according to the direction of a hit. A spot is a centre angle in degrees and a
 * width, where each side spans width × 180 degrees. A PowerSpot hooks the damage its holder
 * inflicts and scales hits whose reversed direction falls inside the spot. Every other type hooks
 * the damage its holder receives. WeakSpot and ShieldSpot scale such hits, SpikeySpot sends scaled
 * damage back to the attacker, and AchillesSpot zeroes hits outside the spot. Hits without a
 * direction are left alone.
 */
using UnityEngine;

public class SpotAbility : Ability {
    public float spotAngle;
    public float spotWidth;
    public Color spotColor;
    public float damageModifier;
    public AbilityType type;

    public override AbilityType AbilityType => type;

    public override string ToString()
    {
        return $"[SpotAbility: spotAngle={spotAngle}, spotWidth={spotWidth}, spotColor={spotColor}, damageModifier={damageModifier}, type={type}]";
    }

    /// <summary>
    /// With spotAngle 10 and spotWidth 0.1, min is -8, which wraps to 352, and max is 28. Since max
    /// is not greater than min, the wrap-around branch accepts angles of 352 and above or 28 and
    /// below, so 5 is inside. Atan2 angles in -180..180 are shifted to 0..360 first.
    /// </summary>
    public bool ContainsAngle(float angle)
    {
        var spotAngleMin = spotAngle - (spotWidth * 180);
        while (spotAngleMin < 0) spotAngleMin += 360;
        var spotAngleMax = spotAngle + (spotWidth * 180);
        while (spotAngleMax < 0) spotAngleMax += 360;
        while (spotAngleMax >= 360) spotAngleMax -= 360;
        while (angle < 0) angle += 360;

        if(spotAngleMax > spotAngleMin) {
            return angle >= spotAngleMin && angle <= spotAngleMax;
        } else {
            return angle >= spotAngleMin || angle <= spotAngleMax;
        }
    }

    protected override Context InitialiseDerived(Wrestler w){
        if(this.type == AbilityType.PowerSpot) {
            w.onAdjustInflictedDamage += (WrestlerHealth.DamageMessage msg, Wrestler target) => {
                if(msg.direction != null) {
                    // Adding 180 measures the opposite of the message direction. A direction of
                    // (1,0) gives 180.
                    var angle = 180 + Mathf.Atan2(msg.direction.Value.y, msg.direction.Value.x) * 57.29578f; // Mathf.Rad2Deg
                    if(ContainsAngle(angle)) {
                        // Adding 0.5 before the int cast rounds to nearest for positive amounts.
                        // 10 × 1.25 = 12.5 becomes 13.
                        msg.amount = (int)(msg.amount * this.damageModifier + 0.5f);
                    }
                }
            };
        } else {
            w.health.onAdjustDamage += (Wrestler target, WrestlerHealth.DamageMessage msg) => {
                if(msg.direction != null) {
                    var angle = Mathf.Atan2(msg.direction.Value.y, msg.direction.Value.x) * 57.29578f; //Mathf.Rad2Deg
                    if(ContainsAngle(angle)) {
                        switch(this.type) {
                        case AbilityType.WeakSpot:
                        case AbilityType.ShieldSpot:
                            // Both types use the same scaling. Whether a hit grows or shrinks
                            // depends only on damageModifier.
                            msg.amount = (int)(msg.amount * this.damageModifier + 0.5f);
                            break;
                        case AbilityType.SpikeySpot:
                            var attacker = msg.attacker;
                            if(attacker != null) {
                                // The holder's own damage is unchanged. The scaled amount goes to
                                // the attacker, reusing the same message, and nothing happens when
                                // the message has no attacker.
                                attacker.health.ApplyDamageWithoutDiscounting(
                                    (int)(msg.amount * this.damageModifier + 0.5f), /* damageMessage: */ msg
                                );
                            }
                            break;
                        }
                    } else {
                        // An AchillesSpot has no case in the switch, so hits inside its spot keep
                        // their full amount and only those hurt.
                        if(this.type == AbilityType.AchillesSpot) {
                            msg.amount = 0;
                        }
                    }
                }
            };
        }
        return new SpotAbilityContext(this, w);
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
        return 0;
    }

    public override float GetTargetAbilityHolderDesirabilityAdjustment(Wrestler attacker, Wrestler target) {
        return 0;
    }

    public class SpotAbilityContext : DerivedContext<SpotAbility> {
        public SpotAbilityContext(SpotAbility ability, Wrestler abilityHolder) : base(ability, abilityHolder){}
    }
}
