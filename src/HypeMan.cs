/*
 * Lets an active, flung holder build up hype on the teammates it bumps, up to maxHypeLevel. When
 * match setup completes, each teammate gets a HypeCookie holding its hype level and particle
 * system. A bump raises the level, updates the particle emission and adds a one-shot fling
 * handler. On the teammate's next fling that handler resets the level, applies damageMultiplier to
 * the fling's bump damage and spawns response particles on opponents it bumps. Death or
 * deselection recycles the particles and resets the level.
 */
using UnityEngine;

public class HypeMan : Ability
{

    #region exposed to rulebook editor

    public ParticleSystem hypedParticlePrefab;
    public ParticleSystem hyperParticlePrefab;
    public ParticleSystem responseParticlePrefab;
    public AudioSequence hypeAudioSequence;
    public float maxHypeLevel = 5;
    public float emissionRatePerLevel = 50;
    public float emissionRateBase = 10;

    #endregion

    public override AbilityType AbilityType
    {
        get
        {
            return AbilityType.HypeMan;
        }
    }

    public override bool HasBumpEffect
    {
        get
        {
            return true;
        }
    }

    protected override Context InitialiseDerived (Wrestler wrestler)
    {

        var myContext = new HypeContext (this, wrestler);
        var myParticles = ParticleCache.CacheForPrefab (hyperParticlePrefab, 10);
        ActivateParticleOnWrestlerActivation (wrestler, myParticles, true);
        Match.instance.onActiveWrestlerChanged += delegate(Wrestler newActive, Wrestler oldActive) {
            if (newActive == wrestler && !newActive.MustSkipGo () && !wrestler.MustSkipGo ()) {
                Arena.instance.speechBubbleController.SpawnConfirmBubble (wrestler, def);
            }
        };
        return myContext;
    }

    public override float GetTargetDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        if (attacker.team != target.team) {
            return 0;
        }
        // Same-team targets with a HypeCookie score target.attack × 3 × (damageMultiplier − 1):
        // attack 10 with multiplier 1.5 gives 15. Having the cookie decides this, not its level.
        var cookie = target.FindCookie<HypeCookie> ();
        if (cookie == null) {
            return 0;
        }
		float multiplier = 3;
		return target.attack * multiplier * (damageMultiplier - 1);
    }

    public override float GetTargetAbilityHolderDesirabilityAdjustment (Wrestler attacker, Wrestler target)
    {
        return 0;
    }

    public class HypeContext : DerivedContext<HypeMan>
    {
        ParticleCache hypedParticleCache;
        ParticleCache responseParticleCache;

        public HypeContext (HypeMan ability, Wrestler abilityHolder) : base (ability, abilityHolder)
        {
            hypedParticleCache = ParticleCache.CacheForPrefab (ability.hypedParticlePrefab, 10);
            responseParticleCache = ParticleCache.CacheForPrefab (ability.responseParticlePrefab, 10);
            // Cookies are added after setup; a wrestler that already has a HypeCookie keeps it, so
            // each wrestler has at most one.
            Match.instance.onSetupComplete += delegate {
                abilityHolder.team.EachWrestler (false, delegate (Wrestler w) {
                    var cookie = w.FindCookie<HypeCookie> ();
                    if (cookie == null) {
                        cookie = new HypeCookie (w, this);
                        w.AddCookie (cookie);
                        // On death the particles go back to the cache and the level resets, if
                        // particles were showing.
                        w.health.onDeath += delegate {
                            if (cookie.sys != null) {
                                hypedParticleCache.Recycle (cookie.sys);
                                cookie.hypeLevel = 0;
                                cookie.sys = null;
                            }
                        };
                    }
                });
            };
        }

        public override bool EligibleForBump ()
        {
            return abilityHolder.isActive && abilityHolder.flung;
        }

        public override void TriggerBumpEffect (Wrestler other)
        {
            if (other != abilityHolder && other.team == abilityHolder.team) {
                var cookie = other.FindCookie<HypeCookie> ();
                // Relies on setup having given the teammate a cookie. At max level the bump does
                // nothing: no level change, sound or fling handler.
                if (cookie.hypeLevel < derivedAbility.maxHypeLevel) {
                    cookie.hypeLevel++;
                    if (cookie.sys == null) {
                        cookie.sys = hypedParticleCache.Spawn (other.position3, Quaternion.identity, false);
                        if (cookie.sys != null) {
                            cookie.sys.transform.SetParent (other.puck.notShadow.transform, true);
                            float adjust = (other.puck.Size + other.puck.RimAdjustment) / 116;
                            cookie.sys.transform.localScale = new Vector3 (adjust, adjust, 1);
                            cookie.sys.transform.position += Vector3.forward * 1;
                        }
                        // Added each time a new particle system is spawned for this teammate;
                        // deselection recycles the particles and resets the level.
                        other.onSelectedChanged += delegate (Wrestler w, bool selected) {
                            if (!selected && cookie.sys != null) {
                                hypedParticleCache.Recycle (cookie.sys);
                                cookie.hypeLevel = 0;
                                cookie.sys = null;
                            }
                        }; 
                    }
                    // Emission is emissionRateBase + (emissionRatePerLevel − 1) × level, set on
                    // the first child's ParticleSystem: with the defaults, level 2 gives 10 + 49 ×
                    // 2 = 108.
                    cookie.sys.transform.GetChild (0).GetComponent<ParticleSystem> ().emissionRate = derivedAbility.emissionRateBase + (derivedAbility.emissionRatePerLevel - 1) * cookie.hypeLevel;
                    if (derivedAbility.hypeAudioSequence) {
                        derivedAbility.hypeAudioSequence.Play (other);
                    }
                    // Each bump that raises the level adds its own handler, so a fling after three
                    // such bumps calls AdjustInProgressBumpDamage three times.
                    other.onFlingOneShot += delegate(Wrestler flung, Vector2 fling, bool isRemoteEcho) {
                        cookie.hypeLevel = 0;
                        flung.AdjustInProgressBumpDamage (derivedAbility.damageMultiplier);
                        flung.bumpAttackState.onBump += delegate(Wrestler attacker, Wrestler collidee, Collision2D collision) {
                            if (attacker.team != collidee.team) {
                                responseParticleCache.Spawn (collidee.position3, Quaternion.identity, true);
                            }
                        };
                    };
                }
            }
        }
    }

    public class HypeCookie : DerivedCookie<HypeMan>
    {

        /// <summary>
        /// Set back to 0 on death, on deselection, or by the one-shot handlers when the teammate is
        /// next flung.
        /// </summary>
        public int hypeLevel;
        public ParticleSystem sys;

        public HypeCookie (Wrestler cookieHolder, HypeContext abilityContext) : base (cookieHolder, abilityContext)
        {
        }
    }
}
