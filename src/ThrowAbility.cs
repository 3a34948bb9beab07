/*
 * Lets the holder, flung with the countdown, grab the first enemy whose cookie trigger it touches
 * and throw it with ThrowAttack, once per turn. During a local countdown fling the holder passes
 * through enemies, and it collides with them again when the fling ends. When a throw starts, both
 * the holder and the thrown enemy stop colliding with the enemy team. The impact callback restores
 * their collisions against every other wrestler. The used flag in ThrowContext is cleared at each
 * active-wrestler change.
 */
using UnityEngine;

public class ThrowAbility : CountdownAbility {
    public ThrowAttack throwAttack;

    public override AbilityType AbilityType => AbilityType.Throw;

    public class ThrowContext : DerivedContext<ThrowAbility> {
        public bool used;
        public ThrowContext(ThrowAbility ability, Wrestler abilityHolder) : base(ability, abilityHolder) {
            this.used = false;
        }
    }

    public class ThrowCookie : DerivedCookie<ThrowAbility> {
        public CircleCollider2D trigger;

        public ThrowCookie(Wrestler cookieHolder, ThrowContext abilityContext) : base(cookieHolder, abilityContext) {

        }
    }

    /// <summary>
    /// Adds a cookie only to wrestlers that lack one, so the call in the trigger handler guarantees
    /// FindCookie finds one.
    /// </summary>
    private void BakeCookies(ThrowContext context) {
        Match.instance.EachWrestler(false, (Wrestler w) => {
            var cookie = w.FindCookie<ThrowCookie>();
            if(cookie == null) {
                w.AddCookie(cookie = new ThrowCookie(w, context));
                cookie.trigger = w.gameObject.AddComponent<CircleCollider2D>();
                cookie.trigger.isTrigger = true;
                cookie.trigger.radius = w.physicsCollider.radius;
            }
        });
    }

    public override Ability.Context InitialiseCountdown(Wrestler wrestler) {
        var context = new ThrowContext(this, wrestler);

        Match.instance.onActiveWrestlerChanged += (Wrestler newActive, Wrestler oldActive) => {
            context.used = false;
        };

        Match.instance.onSetupComplete += () => {
            BakeCookies(context);
        };

        wrestler.onFling += (w, v, isRemoteEcho) => { 
            // Remote echoes are skipped, so only local flings change collisions here.
            if(!wrestler.usingCountdown || isRemoteEcho) return;
            // Ignore collisions by the active wrestler during a throw
            if(wrestler && wrestler.physicsCollider) {
                wrestler.otherTeam.EachWrestler(true, (w2) => {
                    if(w2.physicsCollider) {
                        Physics2D.IgnoreCollision(wrestler.physicsCollider, w2.physicsCollider);
                    }
                });
            }
        };

        wrestler.onFlingEnd += (w) => { 
            if(wrestler && wrestler.physicsCollider) {
                wrestler.otherTeam.EachWrestler(true, (w2) => {
                    if(w2.physicsCollider) {
                        Physics2D.IgnoreCollision(wrestler.physicsCollider, w2.physicsCollider, false);
                    }
                });
            }
        };

      
        wrestler.onTrigger += (Collider2D collider)  => {
            if(!wrestler.usingCountdown) return;
            var other = collider.GetComponent<Rigidbody2D>() ? collider.GetComponent<Rigidbody2D>().GetComponent<Wrestler>() : null;
            // Unlike SwingKick, only enemies can be grabbed.
            if(other && !other.dead && !context.used && other.team != wrestler.team) {
                BakeCookies(context);
                var cookie = other.FindCookie<ThrowCookie>();
                if(collider == cookie.trigger) {
                    // used is set before the attack starts, so later touches in the same turn do
                    // nothing.
                    context.used = true;
                    // Ignore collisions between players immediately if they are about to matchup.
                    wrestler.otherTeam.EachWrestler(true, (w2) => {
                        Physics2D.IgnoreCollision(wrestler.physicsCollider, w2.physicsCollider);
                        Physics2D.IgnoreCollision(other.physicsCollider, w2.physicsCollider);
                    });
                    
                    // No impact target is given. The callback is passed as the impact callback.
                    wrestler.DoAutomatedAttack(throwAttack, context, Wrestler.DamageType.Ability, other, /* impactTarget: */ null, /* onImpact */  () => {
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
        };

        return context;
    }

    public override Vector2 GetFlingVector(Wrestler attacker) {
        return attacker.FindFlingVectorForBumpAttack();
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
        if (target.team == attacker.team) {
            return 0;
        }
        if (!attacker.usingCountdown) {
            return 0;
        }
        // Any enemy scores the same, with no range check. Attack 10 with multiplier 1.5 gives 15.
        return attacker.attack * damageMultiplier;
    }
}
