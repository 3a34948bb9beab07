/*
 * Drives a single-target leap attack. The nearest attackable wrestler is chosen, then the
 * enactment hands both wrestlers to a point-to-point animation that carries the attacker to a spot
 * beside the target. One callback passed to the animation deals the damage and restores layers.
 * The other restores layers again, calls the caller's completion action, resets the attacker's
 * puck and sets the flag that Update reports, so the enactment ends once that second callback has
 * run.
 */
using UnityEngine;

public class AnimatedAerial : TurnbuckleAttack {

    public PointToPointAnimation p2pAnimation;
    public AudioSequence impactAudioSequence, leapAudioSequence;

    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        // Fills only slot 0; numPopulated is 1 when FindClosestTarget finds a living attackable
        // wrestler and 0 otherwise.
        populate[0] = FindClosestTarget(attacker);
        if (populate[0] == null) {
            numPopulated = 0;
            return false;
        }
        numPopulated = 1;
        return true;
    }

    public override AutomatedAttack.Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets,
                                                    int numTargets, Ability.Context abilityContext, System.Action onComplete)
    {
        return new AnimatedAerialEnactment(this, attacker, damageType, targets, abilityContext, onComplete);
    }

    public class AnimatedAerialEnactment : AutomatedAttack.Enactment {
        Wrestler[] _targets;
        AnimatedAerial _attack;
        bool _complete;
        public AnimatedAerialEnactment(AnimatedAerial attack, Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets,
                                       Ability.Context abilityContext, System.Action onComplete) : base(attacker, abilityContext) {
            _targets = targets;
            _attack = attack;
            _complete = false;
            if (_attack.leapAudioSequence != null) _attack.leapAudioSequence.Play(attacker);
            // The target's own layer is read before both wrestlers move to the disposal layer so
            // it can be restored afterwards; the attacker is always put back on the default layer
            // instead.
            int origTargetLayer = _targets[0].gameObject.layer;
            attacker.SetLayer(LayerUtils.LayerDisposal);
            _targets[0].SetLayer(LayerUtils.LayerDisposal);
            // The landing point sits half a radius from the target's centre toward the attacker:
            // target at (0,0), attacker at (4,0) and radius 2 give (1,0).
            Vector2 target = _targets[0].position3 + (attacker.position3 - _targets[0].position3).normalized * _targets[0].radius * 0.5f;

            _attack.p2pAnimation.Perform(attacker, _targets[0], target, PointToPointAnimation.LayerRestorationType.None,
                                             () => {
                WrestlerHealth.DamageMessage dmgMsg = WrestlerHealth.DamageMessage.GetFromPool();
                dmgMsg.Initialise(_attack, attacker, damageType, 0, _attack.impactAudioSequence, false, false,
                                      abilityContext, null);
                attacker.Hurt(_targets[0], dmgMsg);
                attacker.DestroyNearbyBoxes();
                dmgMsg.ReturnToPool();
                attacker.SetLayer(LayerUtils.LayerDefault);
                _targets[0].SetLayer(origTargetLayer);
            },
                                             () => {
                // Unity treats destroyed objects as false here, so layers are only restored on
                // wrestlers that are still present.
                if (_targets[0]) _targets[0].SetLayer(origTargetLayer);
                if (attacker) attacker.SetLayer(LayerUtils.LayerDefault);
                if (onComplete != null) onComplete();
                if (!attacker || !attacker.puck) {
                    Debug.LogWarningf("({0}): AnimatedAerialEnactment puck is null", this);
                } else {
                    // The puck is only reset when it is still present.
                    attacker.puck.height = attacker.puck.normalHeight;
                    attacker.puck.transform.localScale = Vector3.one;
                    attacker.puck.transform.rotation = Quaternion.identity;
                }
                _complete = true;
            });
        }
        /// <summary>
        /// Keeps returning true until the second animation callback sets _complete.
        /// </summary>
        public override bool Update()
        {
            return !_complete;
        }
    }
}
