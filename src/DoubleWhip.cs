/*
 * A whip attack that swings one opponent into another. Targeting pairs every reachable opponent
 * with the wrestler it could be flung at from the farthest distance, then keeps the pair with the
 * longest run. Slot 0 holds the thrown wrestler and slot 1 the dummy. The enactment aims the fling
 * at the dummy and, on the first qualifying collision, splits damage between the thrown wrestler
 * and whoever it hit.
 */
using UnityEngine;

public class DoubleWhip : PullSwingAttack {
    public float minDistanceToDummy = 2f;

    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        Wrestler found = null, foundDummy = null;
        float longestRun = 0;
        attacker.match.EachWrestler(true, w => {
            float distance;
            Wrestler dummy;
            if (attacker.CanAttack(w) && !w.dead
                && attacker.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask) && FindBestDummy(attacker, w, out dummy, out distance)) {
                // The strict comparison starting from zero means a pair with no distance is never
                // picked, and ties keep the first pair found.
                if (distance > longestRun) {
                    found = w; foundDummy = dummy;
                    longestRun = distance;
                }
            }
        });
        if (found) {
            populate[0] = found;
            populate[1] = foundDummy;
            numPopulated = 2;
        }
        else numPopulated = 0;
        return found != null;
    }

    public bool FindBestDummy(Wrestler attacker, Wrestler target, out Wrestler dummy, out float distance)
    {
        float retDistance = 0f;
        Wrestler retDummy = null;
        dummy = null;
        attacker.match.EachWrestler(true, w => {
            // The squared comparison avoids a square root: a minDistanceToDummy of 2 rejects any
            // wrestler whose squared distance from the target is 4 or less.
            if ((w.position - target.position).sqrMagnitude > minDistanceToDummy * minDistanceToDummy
                && IsSuitableDummy(attacker, target, w)) {
                var vec = w.position3 - target.position3;
                var dist = vec.magnitude;
                if (dist > retDistance
                    && target.HasPathTo(w.gameObject, LayerUtils.ObstructionLayerMask, attacker.physicsCollider)) {
                    retDistance = dist;
                    retDummy = w;
                }
            }
        });
        distance = retDistance;
        dummy = retDummy;
        // A distance above zero is the only signal that a dummy was found.
        return distance > 0f;
    }

    public override AutomatedAttack.Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets,
                                                    int numTargets, Ability.Context abilityContext, System.Action onComplete)
    {
        return new DoubleWhipEnactment(this, attacker, damageType, targets, numTargets, abilityContext, onComplete);
    }
        
    [System.Serializable] public class DoubleWhipEnactment : PullSwingEnactment {
        bool _damageApplied;

        public DoubleWhipEnactment(DoubleWhip attack, Wrestler attacker, Wrestler.DamageType damageType,
                                   Wrestler[] targets, int numTargets, Ability.Context abilityContext, System.Action onComplete)
            : base(attack, attacker, damageType, targets, numTargets, abilityContext, onComplete) { }

        protected override Vector3 GetFlingTarget()
        {
            return _targets[1].position3;
        }

        protected override void TargetCollision(Collision2D collision)
        {
            if (!_damageApplied) {
                // _damageApplied is tested before the loop, so every qualifying wrestler in this
                // one collision is hit, and the thrown wrestler takes half damage for each; later
                // collisions deal nothing. The wrestler struck need not be the chosen dummy.
                _targets[0].EachOtherWrestler(collision, w => {
					if (w.health.hitPoints > 0 && _attacker.CanAttack(w)) {
						WrestlerHealth.DamageMessage dmgMsg = WrestlerHealth.DamageMessage.GetFromPool();
						dmgMsg.Initialise(_attack, _attacker, _damageType, 0, _attack.impactAudio, false, false, _abilityContext);
						_attacker.Hurt(_targets[0], dmgMsg, 0.5f);
						dmgMsg.ReturnToPool();
						dmgMsg = WrestlerHealth.DamageMessage.GetFromPool();
						dmgMsg.Initialise(_attack, _attacker, _damageType, -1, _attack.impactAudio, false, false, _abilityContext);
						_attacker.Hurt(w, dmgMsg, 0.5f);
						dmgMsg.ReturnToPool();
						_damageApplied = true;
					}
				});
            }
        }
    }
}
