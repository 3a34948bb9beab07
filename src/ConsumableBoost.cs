/*
 * Applies a boost's optional overrides to a wrestler: the bump attack, the fling-release particle
 * and the attack boost effect are each applied only when their field is set. The returned Context
 * pairs the boost with its holder, and a Cookie wraps such a context with the wrestler holding the
 * cookie.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ConsumableBoost : MonoBehaviour
{
	public BumpAttack replacementBumpAttack;
	
	public ParticleSystem replaceFlingReleaseParticle;
	
	public AttackBoostEffect attackBoostEffect;
	
	public class Context
	{
		public ConsumableBoost boost;
		
		public Wrestler boostHolder;
		
		public Context(ConsumableBoost boost, Wrestler boostHolder)
		{
			this.boost = boost;
			this.boostHolder = boostHolder;
		}
	}
	
	public virtual Context Initialise(Wrestler wrestler)
	{
		Context ret = new Context(this, wrestler);
		
		if (replacementBumpAttack != null)
		{
			wrestler.bumpAttack = replacementBumpAttack;
		}
		
		if (replaceFlingReleaseParticle != null)
		{
			wrestler.flingReleaseParticlePrefab = replaceFlingReleaseParticle;
			// The particle cache is rebuilt from the new prefab so that releases draw from the
			// replacement rather than from a cache of the old particle.
			wrestler.flingReleaseParticleCache = ParticleCache.CacheForPrefab(wrestler.flingReleaseParticlePrefab, 2);
		}
		
		if (attackBoostEffect != null)
		{
			AttackBoostEffect attackBoostEffectInstance = Instantiate(attackBoostEffect);
			attackBoostEffectInstance.transform.SetParent(wrestler.puck.notShadow);
			attackBoostEffectInstance.transform.localPosition = new Vector3(0, 0, 0);
			// As first sibling under notShadow, the effect is drawn before, and so behind, the
			// other UI there.
			attackBoostEffectInstance.transform.SetAsFirstSibling();
			attackBoostEffectInstance.SetWrestler(wrestler);
		}
		
		return ret;
	}
	
	public class Cookie
	{
		public ConsumableBoost.Context boostContext;
		public Wrestler cookieHolder;
		
		public Cookie(Wrestler cookieHolder, ConsumableBoost.Context boostContext)
		{
			this.boostContext = boostContext;
			this.cookieHolder = cookieHolder;
		}
	}
}
