/*
 * Lets the active wrestler, flung with the countdown, kick off a teammate into an automated attack
 * on the nearest enemy. After setup, every wrestler carries a SwingKickCookie with an extra
 * trigger circle. A countdown fling makes the holder pass through its teammates. Touching a
 * teammate's cookie trigger starts the swing once per turn. Collisions are restored when the
 * attack ends and at each turn change. ApplyAbilityMultiplierToBumps follows the used flag, so the
 * multiplier only applies after the kick has fired.
 */
using System;
using UnityEngine;

public class SwingKick : CountdownAbility {
    public SwingKickAttack swingAttack;

    public override AbilityType AbilityType => AbilityType.SwingKick;
    
    
    public class SwingKickContext : DerivedContext<SwingKick> {
        public bool used;
        public SwingKickContext(SwingKick ability, Wrestler abilityHolder) : base(ability, abilityHolder) {
            this.used = false;
        }

        public override bool ApplyAbilityMultiplierToBumps() {
            return this.used;
        }
    }

    public class SwingKickCookie : DerivedCookie<SwingKick> {
        public CircleCollider2D trigger;

        public SwingKickCookie(Wrestler cookieHolder, SwingKickContext abilityContext) : base(cookieHolder, abilityContext) {

        }
    }

    /// <summary>
    /// Adds a cookie only to wrestlers that lack one, so repeated calls are harmless. The trigger
    /// handler calls it again so that FindCookie never returns null there.
    /// </summary>
    private void BakeCookies(SwingKickContext context) {
        Match.instance.EachWrestler(false, (Wrestler w) => {
            var cookie = w.FindCookie<SwingKickCookie>();
            if(cookie == null) {
                w.AddCookie(cookie = new SwingKickCookie(w, context));
                cookie.trigger = w.gameObject.AddComponent<CircleCollider2D>();
                cookie.trigger.isTrigger = true;
                cookie.trigger.radius = w.physicsCollider.radius;
            }
        });
    }

    public override Ability.Context InitialiseCountdown(Wrestler wrestler) {
        var context = new SwingKickContext(this, wrestler);

        // true stops the holder colliding with each teammate, false restores it. The holder itself
        // is skipped.
        Action<bool> ignoreTeammates = (ignore) => {
            wrestler.team.EachWrestler(true, (w2) => {
                if(w2 == wrestler) return;
                if(w2 && wrestler && w2.physicsCollider && wrestler.physicsCollider) {
                    Physics2D.IgnoreCollision(wrestler.physicsCollider, w2.physicsCollider, ignore);
                }
            });
        };

        Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
            context.used = false;
            ignoreTeammates(false);
        };

        Match.instance.onSetupComplete += () => {
            BakeCookies(context);
        };

        // Remote echoes are skipped.
        wrestler.onFling += (w, v, isRemoteEcho) => { 
            if(!wrestler.usingCountdown || isRemoteEcho) return;
            ignoreTeammates(true);
        };
      
        wrestler.onTrigger += (Collider2D collider)  => {
            if(!wrestler.usingCountdown) return;
            var other = collider.GetComponent<Rigidbody2D>() ? collider.GetComponent<Rigidbody2D>().GetComponent<Wrestler>() : null;
            if(other && !other.dead && !context.used && other.team == wrestler.team) {
                BakeCookies(context);
                var cookie = other.FindCookie<SwingKickCookie>();
                // Only the teammate's cookie trigger counts, not its physics collider.
                if(collider == cookie.trigger) {
                    // If there is no target, used stays false, so a later touch in the same turn
                    // can try again.
                    var target = AutomatedAttack.FindClosestTarget(wrestler, /* exclude: */ null);
                    if(target) {
                        context.used = true;
                        Match.instance.RegisterAutomatedAttackStart(wrestler);
                        wrestler.CancelAttack();
                        wrestler.DoAutomatedAttack(
                            swingAttack, context, Wrestler.DamageType.Ability, other, target, () => {
                                Match.instance.RegisterAutomatedAttackEnd(wrestler);
                                // When the attack ends, the holder and the teammate collide again
                                // with every other wrestler.
                                Match.instance.EachWrestler(true, (Wrestler w2) => {
                                    if(w2 != wrestler) {
                                        Physics2D.IgnoreCollision(wrestler.physicsCollider, w2.physicsCollider, false);
                                    }
                                    if(w2 != other) {
                                        Physics2D.IgnoreCollision(other.physicsCollider, w2.physicsCollider, false);
                                    }
                                });
                            });
                    }
                }
            }
        };

        return context;
    }

    public override Vector2 GetFlingVector(Wrestler attacker) {
        return attacker.FindFlingVectorForBumpAttack();
    }

    /// <summary>
    /// For a teammate, each enemy within the swing's reach adds attack × damageMultiplier, and 3 ×
    /// attack is taken off. With attack 10 and multiplier 2, two enemies give 40 − 30 = 10, but one
    /// enemy gives −10.
    /// </summary>
    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
        if (target.team != attacker.team) {
            return 0;
        }
        if (!attacker.usingCountdown) {
            return 0;
        }
        var ret = 0f;
        const float cost = 3;
        swingAttack.EachTargetInRange(attacker, target, w => {
            if(w.team != attacker.team) ret += attacker.attack * damageMultiplier;
        });
        ret -= cost * attacker.attack;
        return ret;
    }
}
