/*
 * Runs an aerial countdown attack that jumps the wrestler to a chosen landing spot. At setup it
 * creates a hidden reticle under the arena's wrestler container and hooks wrestler and replay
 * events. While the countdown is in use, the reticle follows the planned fling. It hides again
 * once the fling happens, is cancelled or its replay animation finishes. Both the reticle position
 * and the automatic aim in GetFlingVector come from the JumpBumpAttack held in bumpAttack. The aim
 * prefers a landing spot between two close enemies over a single enemy.
 */
using UnityEngine;

public class JumpAttack : CountdownAbility {
    public GameObject reticleInPrefab;
    private GameObject reticleInstance;
    
    public override AbilityType AbilityType => AbilityType.JumpAttack;

    public override Ability.Context InitialiseCountdown(Wrestler wrestler){
        reticleInstance = Instantiate(reticleInPrefab);
        // Passing true keeps the reticle's world placement while it moves under the wrestler
        // container.
        reticleInstance.transform.SetParent(Arena.instance.wrestlers, true);
        reticleInstance.SetActive(false);
        wrestler.onPlannedFlingChanged += (Vector2 flingVector) => {
            if(wrestler.usingCountdown) {
                reticleInstance.SetActive(flingVector != Vector2.zero);
                // Moves the reticle to the end of the sibling order on every change. The fling,
                // cancel and replay handlers move the wrestler back to the end when the reticle
                // hides.
                reticleInstance.transform.SetAsLastSibling();
                // The cast throws an InvalidCastException if bumpAttack is not a JumpBumpAttack.
                var jb = (JumpBumpAttack) this.bumpAttack;
                Vector2 targetPos = jb.TargetPositionForFlingVector(wrestler, flingVector);
                reticleInstance.transform.position = targetPos;
            }
        };
        wrestler.onFling += (
            (Wrestler w, Vector2 v, bool isRemoteEcho) => {
                this.reticleInstance.SetActive(false);
                wrestler.transform.SetAsLastSibling();
            }
        );
        wrestler.onFlingCancel += () => {
            this.reticleInstance.SetActive(false);
            wrestler.transform.SetAsLastSibling();
        };
        Match.instance.replayController.onFlingAnimationComplete += () => {
            this.reticleInstance.SetActive(false);
            wrestler.transform.SetAsLastSibling();
        };
        return new JumpAttackContext(this, wrestler);
    }

    public override bool IsAerial() {
        return true;
    }

    public bool IsInRange(Wrestler attacker, Wrestler defender, float range)
    {
        // The reach is range plus both radii minus 10, and it is squared so the distance needs no
        // square root. With range 100 and radii 20 and 20, the reach is 130 and rSquared is 16900,
        // so wrestlers 120 apart (14400) are in range. Only x and y of position3 count.
        var rSquared = (range + attacker.radius + defender.radius - 10) * (range + attacker.radius + defender.radius - 10);
        return ((Vector2)attacker.position3 - (Vector2)defender.position3).sqrMagnitude < rSquared;
    }

    public override Vector2 GetFlingVector(Wrestler attacker) {
        var jb = (JumpBumpAttack) this.bumpAttack;
        var range = jb.GetRange();
        var bestDoubleFlingVector = Vector2.zero;
        var bestSingleFlingVector = Vector2.zero;
        // Both best scores start at 0, so they double as "found" flags, and a target with 0 hit
        // points is never picked.
        var bestDamagePair = 0f;
        var bestDamageSingle = 0f;
        attacker.otherTeam.EachWrestler(true, target1 => {
            if (IsInRange(attacker, target1, range)) {
                // The single choice is the enemy with the most hit points. A fling vector no
                // longer than the attacker's radius is rejected, so the target is not taken.
                if (target1.health.hitPoints > bestDamageSingle) {
                    Vector2 fv = jb.FlingVectorForTarget(attacker, target1.position3);
                    if (fv.sqrMagnitude > attacker.radius * attacker.radius) {
                        bestDamageSingle = target1.health.hitPoints;
                        bestSingleFlingVector = fv;
                    }
                }
                attacker.otherTeam.EachWrestler(true, target2 => {
                    // Ordering by instance ID visits each unordered pair once and never pairs an
                    // enemy with itself.
                    if(target2.GetInstanceID() <= target1.GetInstanceID()) return;
                    var damagePair = target1.health.hitPoints + target2.health.hitPoints;
                    // Only a lower total is skipped, so a later pair with an equal total replaces
                    // the earlier one.
                    if(damagePair < bestDamagePair) return;
                    // Two enemies with radii 20 and an attacker of radius 20 give r = 70. Pairs
                    // further apart than that are skipped. Unlike IsInRange, this check and the
                    // midpoint check below use position and the bare range, with no radii added.
                    var r = target1.radius + target2.radius + 2*attacker.radius - 10;
                    if((target1.position - target2.position).sqrMagnitude > r*r) return;
                    var center = (target1.position + target2.position)/2;
                    if((attacker.position - center).sqrMagnitude > range*range) return;
                    Vector2 fv = jb.FlingVectorForTarget(attacker, center);
                    if(fv.sqrMagnitude <= attacker.radius * attacker.radius) return;
                    bestDamagePair = damagePair;
                    bestDoubleFlingVector = fv;
                });
            }
        });
        // Any valid pair beats the best single target, whatever their hit points. A zero vector
        // means nothing was worth aiming at.
        if (bestDamagePair > 0) {
            return bestDoubleFlingVector;
        } else if (bestDamageSingle > 0) {
            return bestSingleFlingVector;
        } else {
            return Vector2.zero;
        }
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target) {
        return 0;
    }

    public class JumpAttackContext : DerivedContext<JumpAttack> {
        public JumpAttackContext(JumpAttack ability, Wrestler abilityHolder) : base(ability, abilityHolder){}
    }
}
