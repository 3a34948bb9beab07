/*
 * Picks an enemy to sling into a ring corner and drives the shared pull-and-fling sequence toward
 * that corner. Target selection and Enact both rely on FindBestCorner. It filters corners by
 * distance on each axis and by the base class's secondary-target geometry, then keeps the farthest
 * one the target has a path to. The enactment subclass redirects the fling to the stored corner
 * transform. It applies damage once, when the target first triggers against a CornerBumper.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// ==================== AUTOMATED ATTACKS ===================

/// <summary>
/// A variant of PullSwingAttack that slings an enemy into a corner.
/// First finds the corner he's further away from.
/// </summary>
public class IrishWhip : PullSwingAttack
{
    /// <summary>
    /// Minimum gap on each axis, checked separately, between the target and a corner; a corner
    /// closer than this in x or in y is skipped.
    /// </summary>
    float minimumDistanceFromRopes = 0.7f;
    
    // DL-2806
    // FindBestTargets must also correspond to a valid corner.

    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        Wrestler found = null;
        float longestRun = 0;
        attacker.match.EachWrestler(true, (w) =>
        {
            float distance;
            Transform corner;
            if (attacker.CanAttack(w) && !w.dead && !w.IsOutOfRing)
            {
                if (FindBestCorner(attacker, w, out corner, out distance))
                {
                    if (longestRun < distance)
                    {
                        found = w;
                        longestRun = distance;
                    }
                }
            }
        });

        if (found)
        {
            populate[0] = found;
            numPopulated = 1;
        }
        else
        {
            numPopulated = 0;
        }

        return found != null;
    }

    protected bool IsSuitableCorner(Wrestler attacker, Wrestler target, Transform potentialSecondary)
    {
        // Example: target at (1, 1) and corner at (1.5, 4) give an x gap of 0.5, under 0.7, so the
        // corner is rejected before the shared geometry test runs.
        if (Mathf.Abs(target.position.x - potentialSecondary.transform.position.x) < minimumDistanceFromRopes)
            return false;
            
        if (Mathf.Abs(target.position.y - potentialSecondary.transform.position.y) < minimumDistanceFromRopes)
            return false;

        return IsSuitableSecondaryTarget(attacker, target, potentialSecondary);
    }
    /// <summary>
    /// Keeps the farthest suitable corner the target has a path to; the path check runs only for a
    /// corner that would beat the current best. Returning false means no corner passed, with corner
    /// left null and distance 0.
    /// </summary>
    protected bool FindBestCorner(Wrestler attacker, Wrestler target, out Transform corner, out float distance)
    {
        distance = 0;
        corner = null;
        CornerBumper[] corners = Arena.instance.GetCorners();
        for (int i = 0; i < corners.Length; ++i)
        {
            if (!IsSuitableCorner(attacker, target, corners[i].transform))
                continue;

            Vector3 line = corners[i].transform.position - target.position3;
            float candidateDistance = line.magnitude;
            if (candidateDistance > distance)
            {
                if (target.HasPathTo(corners[i].gameObject, LayerUtils.ObstructionLayerMask, 
                                     attacker.physicsCollider, true))
                {
                    distance = candidateDistance;
                    corner = corners[i].transform;
                }
            }
        }
        
        return distance > 0;
    }
    

    public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType, Wrestler[] targets,
                                    int numTargets, Ability.Context abilityContext, Action onComplete)
    {
        float distance;
        Transform foundCorner;
        // The corner is searched again here rather than carried over from target selection, so it
        // reflects positions at the moment the attack starts.
        if (FindBestCorner(attacker, targets[0], out foundCorner, out distance))
        {
            IrishWhipEnactment enactment = new IrishWhipEnactment(this, 
                                                                  attacker, 
                                                                  damageType, 
                                                                  targets, 
                                                                  numTargets, 
                                                                  abilityContext, 
                                                                  foundCorner, 
                                                                  onComplete);
                                                                  
            return enactment;    
        }
        else 
        {
            // Returns null instead of an enactment when no corner qualifies, so callers of Enact
            // must handle a null result.
            Debug.LogErrorf(attacker, "{0}: Failed to find corner for IrishWhip!", attacker);
            return null;
        }
    }


    [Serializable]
    public class IrishWhipEnactment : PullSwingEnactment
    {
        Transform _corner;
        bool _damageApplied;

        public IrishWhipEnactment(IrishWhip attack, Wrestler attacker, Wrestler.DamageType damageType,
                                  Wrestler[] targets, int numTargets, Ability.Context abilityContext, 
                                  Transform corner, Action onComplete)
            : base(attack, attacker, damageType, 
                   targets, numTargets, abilityContext, onComplete)
        {
            _corner = corner;
        }

        /// <summary>
        /// Aims the base class's approach point and pull direction at the chosen corner.
        /// </summary>
        protected override Vector3 GetFlingTarget()
        {
            return _corner.position;
        }
        
        protected override void TargetTrigger(Collider2D other)
        {
            // Only a trigger on a CornerBumper counts, and _damageApplied limits damage to the
            // first such contact for the whole whip.
            if (other.GetComponent<CornerBumper>() && !_damageApplied)
            {
                _damageApplied = true;
                // The pooled message is initialised, used for the single hurt call, then returned
                // to the pool in the same step.
                WrestlerHealth.DamageMessage damage = WrestlerHealth.DamageMessage.GetFromPool();
                damage.Initialise(_attack, _attacker, _damageType, 0, _attack.impactAudio, false, false, _abilityContext);
                _attacker.Hurt(_targets[0], damage, 1);
                damage.ReturnToPool();
            }
        }
    }    
}
