/*
 * Slides the attacker out of the ring and brings it back later, when the match makes it the active
 * wrestler again. The constructor does all the exit work. It starts the audio, sends the wrestler
 * out of the ring and plays the slide animation. When the animation ends it parks the wrestler by
 * the ropes and reports completion. Update only reports whether that slide has finished.
 * ReenterRing stays subscribed to the match's active-wrestler event after the enactment is done,
 * and it handles the return on a later turn.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

// ==================== AUTOMATED ATTACKS ===================


/// <summary>
/// A special case.
/// Slide out of the ring and re-enter when the attacker becomes active again.
/// </summary>
public class HideAttack : AutomatedAttack
{
    public AudioSequence startAudio;
    public AudioSequence returnAudio;
    
    
    /// <summary>
    /// No targets are needed, so it reports success with zero populated, and the enactment works on
    /// the attacker alone.
    /// </summary>
    public override bool FindBestTargets(Wrestler attacker, Wrestler[] populate, int maxPopulate, out int numPopulated)
    {
        numPopulated = 0;
        
        return true;
    }


    public override Enactment Enact(Wrestler attacker, Wrestler.DamageType damageType,
                                    Wrestler[] targets, int numTargets, Ability.Context abilityContext, Action onComplete)
    {
        HideAttackEnactment enactment = new HideAttackEnactment(this, 
                                                                attacker, 
                                                                damageType, 
                                                                targets, 
                                                                numTargets, 
                                                                abilityContext, 
                                                                onComplete);
                                                                
        return enactment;
    }


    public class HideAttackEnactment : Enactment
    {
        /// <summary>
        /// Invoked just before the attacker re-enters the ring, after the return audio plays; when
        /// it is null it is skipped.
        /// </summary>
        public Action onReenter;
        
        protected Wrestler[] _targets;
        protected Wrestler.DamageType _damageType;
        protected int _numTargets;
        protected Action _onComplete;
        protected HideAttack _attack;
        protected bool _done;
    
        public HideAttackEnactment(HideAttack attack, Wrestler attacker, Wrestler.DamageType damageType,
                                   Wrestler[] targets, int numTargets, Ability.Context abilityContext, Action onComplete)
            : base(attacker, abilityContext)
        {
            _onComplete = onComplete;
            _attack = attack;
            _damageType = damageType;
            _targets = targets;
            _numTargets = numTargets;
            
            // This subscription outlives the enactment: Update reports done once the exit slide
            // ends, but ReenterRing stays hooked until the attacker's next usable turn.
            Match.instance.onActiveWrestlerChanged += ReenterRing;
            Match.instance.RegisterAutomatedAttackStart(attacker);
            
            attacker.velocity = Vector2.zero;
            
            if (attack.startAudio)
                attack.startAudio.Play(_attacker);
                
            attacker.SendOutOfRing();
            attacker.transform.SetAsLastSibling();
            // The completion steps run only when the slide animation finishes, so Update keeps
            // returning true until then.
            attacker.puck.PlayAnimation("ExitSlide", true, () =>
            {
                attacker.puck.AssumeTwoDeePosition();
                // Keeps the current x and places the attacker one radius above the left
                // under-ropes marker.
                Vector2 destination = new Vector2(attacker.position.x,
                                                  Arena.instance.underRopesLeft.transform.position.y +
                                                  attacker.radius);
                attacker.TweenTo(destination, 0.1f, () => { });
                attacker.puck.PlayAnimation("Idle", false, () => { });
                
                Match.instance.RegisterAutomatedAttackEnd(attacker);
                
                // Clearing the callback right after calling it means a second run of this block
                // cannot report completion twice.
                if (_onComplete != null)
                {
                    _onComplete();
                    _onComplete = null;
                }
                
                _done = true;
            });
        }
        
        public void ReenterRing(Wrestler newW, Wrestler oldW)
        {
            // Acts only when the attacker itself becomes active and is not made to skip its go;
            // otherwise the handler stays subscribed for a later change.
            if (newW == _attacker && !newW.MustSkipGo())
            {
                if (_attacker.IsOutOfRing)
                {
                    if (_attack.returnAudio)
                        _attack.returnAudio.Play(_attacker);
                        
                    if (onReenter != null)
                        onReenter();
                        
                    _attacker.ReenterRing();
                }
                
                // Unsubscribes even when the attacker is already back in the ring, so the return
                // logic runs at most once per subscription.
                Match.instance.onActiveWrestlerChanged -= ReenterRing;
            }
        }
        
        public override void Abort()
        {
        }
        
        
        public override bool Update()
        {
            return !_done;
        }
    }
}
