/*
 * Spins the attacker in a swing that damages enemies it hits, then throws it at an opponent. The
 * enactment hands three delegates to SwingAnimation.Perform: a per-hit damage callback, a
 * finishing callback and a per-frame UpdateSwingCentre. The finishing callback picks a throw
 * target and runs PointToPointAnimation, or completes at once if there is none. A collision
 * handler on the attacker adds contact hits, rate-limited per wrestler. Its hit count, together
 * with a countdown, decides in UpdateSwingCentre when the swing may stop. The swing centre also
 * drifts toward a second wrestler.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// ==================== AUTOMATED ATTACKS ===================

public class SwingKickAttack : AutomatedAttack
{
    public AudioSequence impactAudio;
	public SwingAnimation swingAnimation;
	public PointToPointAnimation throwAnimation;
	
	public float swingDegrees = 360;
	public float damageMultiplier = 1.2f;
	public float throwDamageMultiplier = 1.5f;
	/// <summary>
	/// Speed per second at which the swing centre drifts toward the drift target; it is scaled by
	/// frame time.
	/// </summary>
	public float driftSpeed = 100;
	public float driftTime = 4;
	/// <summary>
	/// allowStop needs more hits than this, so with 3 the swing may stop from the fourth hit on.
	/// </summary>
	public int maxHits = 3;
	public float minTimeBetweenHits = 0.15f;
	
	/// <summary>
	/// Populates nothing and succeeds; the enactment still reads targets[0] as the swing subject
	/// and targets[1] as the drift target, so callers must pass at least two entries.
	/// </summary>
	public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
	{
		numPopulated = 0;
		return true;
	}


	public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType,
									Wrestler[] targets, int numTargets, Ability.Context abilityContext, Action onComplete)
	{
		var enactment = new SwingKickAttackEnactment(this,
													 attacker,
													 damageType,
													 targets, 
													 numTargets, 
													 abilityContext,
													 onComplete);
													
		return enactment;
	}
	
	public void EachTargetInRange(Wrestler attacker, 
								  Wrestler friend,
								  Action<Wrestler> action)
	{
		// Range is the swing radius plus the attacker's radius, measured from the friend's
		// position rather than the attacker's.
		Wrestler.EachWrestlerInRange(friend.position3, swingAnimation.swingRadius + attacker.radius, action);
	}
	
	public bool IsEnemyInRange(Wrestler attacker, Wrestler friend)
	{
		bool result = Wrestler.FindWrestlerInRange(friend.position3, swingAnimation.swingRadius + attacker.radius, attacker.otherTeam) != null;
		return result;
	}



    public class SwingKickAttackEnactment : Enactment
    {
        protected Wrestler[] _targets;
        protected Wrestler _driftTowards;
        protected Wrestler.DamageType _damageType;
        protected int _numTargets;
        protected Action _onComplete;
        protected SwingKickAttack _attack;
        protected bool _damageApplied;
        protected bool complete;
        protected float _timeLeft;
        protected int _numHits;
        protected float hitCooldown;
        protected Wrestler lastWrestlerHit;
        protected Vector2 lastPos = Vector2.zero;
        protected Vector2 prevPos = Vector2.zero;

        public SwingKickAttackEnactment(SwingKickAttack attack, Wrestler attacker, Wrestler.DamageType damageType,
                                        Wrestler[] targets, int numTargets, Ability.Context abilityContext, Action onComplete)
            : base(attacker, abilityContext)
        {
            _onComplete = onComplete;
            _attack = attack;
            _damageType = damageType;
            _targets = targets;
            _numTargets = numTargets;
            _timeLeft = attack.driftTime;
            // targets[1] is the wrestler the swing centre drifts toward.
            _driftTowards = targets[1];


            // Body contact during the swing deals damage through TargetCollision; the handler is
            // removed on both completion paths below.
            attacker.onCollision += TargetCollision;
            attack.swingAnimation.Perform(attacker, targets[0],
										  _attack.swingDegrees,
			                              () =>
											{
												// The direction delegate returns the vector from the
												// attacker to the first active opponent, or the
												// attacker's own position when none is found.
												var opposing = attacker.otherTeam.GetWrestler(0, true);
												if(opposing == false)
												{
													return _attacker.position;
												}
												else
												{
													return opposing.position - _attacker.position;
												}
											},
			                              0,
			                              true,
    		                          w => 
                                      {
										  if (attack.impactAudio != null)
											  attack.impactAudio.Play(w);
											  
										  // Each hit reported by the swing animation hurts that
										  // wrestler with damageMultiplier.
										  WrestlerHealth.DamageMessage.Hurt(attack,
												 attacker,
												 w,
												 _attack.damageMultiplier,
												 damageType,
												 0,
												 attack.impactAudio,
												 false,
												 false,
												 abilityContext);
											  
                                      }, 
    		                          () => 
                                      {
										// Looks for an opponent still in the ring. Example with
										// two opponents both out of the ring: it fetches index 0,
										// then 0 again, then 1, and stops with attempts equal to
										// the count, keeping index 1.
										Wrestler throwTarget = null;
										var opposingWrestlerCount = attacker.otherTeam.GetWrestlerCount(true);
								
										if (opposingWrestlerCount > 0)
										{
											attacker.transform.SetAsLastSibling();
											var attempts = 0;
											throwTarget = attacker.otherTeam.GetWrestler(0, true);
											while(throwTarget == null || 
													throwTarget.IsOutOfRing && attempts < opposingWrestlerCount)
											{
												throwTarget = attacker.otherTeam.GetWrestler(attempts++, true);
											}
										}
    									
    									if(throwTarget)
    									{
											// The throw deals throwDamageMultiplier damage in its
											// impact callback, and its finishing callback
											// completes the attack.
											_attack.throwAnimation.Perform(
												attacker,
												throwTarget,
												() => throwTarget.position3,
												PointToPointAnimation.LayerRestorationType.AsFound,
												() => 
												{
													WrestlerHealth.DamageMessage.Hurt(attack,
														 attacker,
														 throwTarget,
														 _attack.throwDamageMultiplier,
														 damageType,
														 0,
														 attack.impactAudio,
														 false,
														 false,
														 abilityContext);
												},
												() => 
												{
													attacker.onCollision -= TargetCollision;
													complete = true;
													onComplete();
												});
										}
										else
										{
											// With no throw target, the attack completes right
											// after the swing.
											attacker.onCollision -= TargetCollision;
											complete = true;
											onComplete();
										}
                                      }, 
                                      UpdateSwingCentre);
        }

        public void TargetCollision(Collision2D collision)
        {
            _attacker.EachOtherWrestler(collision, target =>
            {
                if (target.team != _attacker.team)
                {
                    // A hit counts once the cooldown has passed or when the wrestler differs from
                    // the last one hit, so a new wrestler can be hit during another's cooldown;
                    // these hits always use DamageType.Ability.
                    if (Time.fixedTime > hitCooldown || lastWrestlerHit != target)
                    {
                        WrestlerHealth.DamageMessage.Hurt(_attack,
                                                          _attacker,
                                                          target,
                                                          _attack.damageMultiplier,
                                                          Wrestler.DamageType.Ability,
                                                          0,
                                                          _attack.impactAudio,
                                                          false,
                                                          false,
                                                          _abilityContext);
                        ++_numHits;
                        hitCooldown = Time.fixedTime + _attack.minTimeBetweenHits;
                        lastWrestlerHit = target;
                    }
                }
            });
        }

        private void UpdateSwingCentre(float time, float angle, ref Vector2 swingCentre, ref bool allowStop, ref bool forceStop)
		{
		  if (_driftTowards && !_driftTowards.dead)
		  {
			  // Example: driftSpeed 100 and a 0.02 frame time move the centre 2 units toward the
			  // drift target.
			  swingCentre = swingCentre + (_driftTowards.position - swingCentre).normalized * _attack.driftSpeed * Time.deltaTime;
		  }
		  
		  _timeLeft -= Time.deltaTime;
		
		  // Stopping becomes allowed once driftTime has run out or the hit count exceeds maxHits.
		  allowStop = _timeLeft < 0 || _numHits > _attack.maxHits;

		  // Without a usable drift target, the swing is forced to end after a full turn in either
		  // direction.
		  if (_driftTowards == null || _driftTowards.dead || _driftTowards.IsOutOfRing)
		  {
			  if (Mathf.Abs(angle) > 360)
				  forceStop = true;
		  }
		}
        public override void Abort()
        {
        }


        public override bool Update()
        {
            return !complete;
        }


    }

}
