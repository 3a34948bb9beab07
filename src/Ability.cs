/*
 * Defines the base for ability components: a subclass names its AbilityType and builds, through
 * Initialise, a Context that ties it to one holder wrestler. Context carries the default hooks,
 * which subclasses override: no bump eligibility or effect, no attack prevention, the multiplier
 * applied to bumps, and the ability's damage multiplier. DerivedContext keeps a typed reference to
 * the ability, and DerivedCookie pairs another wrestler with such a context.
 */
using System;
using UnityEngine;

/// <summary>
/// An ability prefab; Initialise gives a wrestler its per-wrestler context, as ConsumableBoost does
/// for boosts.
/// </summary>
public abstract class Ability : MonoBehaviour
{
	public AbilityDef def;

	/// <summary>
	/// A value of 1 leaves damage unchanged; the default Context reads this field on each call.
	/// </summary>
	public float damageMultiplier = 1;

	public abstract AbilityType AbilityType { get; }

	public virtual bool HasBumpEffect
	{
		get { return false; }
	}

	public class Context
	{
		public Ability ability;

		public Wrestler abilityHolder;

		public Context(Ability ability, Wrestler abilityHolder)
		{
			this.ability = ability;
			this.abilityHolder = abilityHolder;
		}

		public virtual bool EligibleForBump()
		{
			return false;
		}

		public virtual void TriggerBumpEffect(Wrestler other)
		{
		}

		public virtual bool PreventAttack(Wrestler attacker)
		{
			return false;
		}

		public virtual bool ApplyAbilityMultiplierToBumps()
		{
			return true;
		}

		public virtual float GetDamageMultiplier()
		{
			return ability.damageMultiplier;
		}
	}

	/// <summary>
	/// Public entry point; each subclass supplies the context through InitialiseDerived.
	/// </summary>
	public Context Initialise(Wrestler wrestler)
	{
		return InitialiseDerived(wrestler);
	}

	protected abstract Context InitialiseDerived(Wrestler wrestler);

	public virtual bool IsCountdownAbility()
	{
		return false;
	}

	public virtual bool IsTurnbuckleAbility()
	{
		return false;
	}

	public abstract float GetTargetDesirabilityAdjustment(Wrestler attacker, Wrestler target);

	public virtual float GetTargetAbilityHolderDesirabilityAdjustment(Wrestler attacker, Wrestler target)
	{
		return 0;
	}

	/// <summary>
	/// Shows a particle on the holder while the active wrestler is the holder itself (boostAttack),
	/// a teammate or an enemy, as asked.
	/// </summary>
	protected void ActivateParticleOnWrestlerActivation(Wrestler wrestler, ParticleCache particleCache, bool boostAttack,
		bool activateForTeammates = false, bool activateForEnemies = false)
	{
		ParticleSystem particle = null;
		// The particle variable lives in this closure, so each change of active wrestler first
		// recycles the particle shown for the previous one, which keeps at most one particle per
		// call of this method.
		Match.instance.onActiveWrestlerChanged += delegate(Wrestler newActive, Wrestler oldActive) {
			if (particle != null)
			{
				particleCache.Recycle(particle);
				particle = null;
			}
			// The check comes after the recycle, so a dead or destroyed holder loses its particle;
			// !wrestler uses Unity's destroyed-object test.
			if (newActive == null || !wrestler || wrestler.dead)
				return;

			// For example, with the holder on one team and an enemy now active, the result is
			// activateForEnemies.
			bool show = newActive == wrestler ? boostAttack
				: newActive.team == wrestler.team ? activateForTeammates : activateForEnemies;
			if (show)
			{
				particle = particleCache.Spawn(wrestler.position3, Quaternion.identity, false);
				if (particle != null)
				{
					// Spawn can return null, which is why this is guarded; worldPositionStays true
					// keeps the particle where it spawned while it follows the puck.
					particle.transform.SetParent(wrestler.puck.notShadow, true);
				}
			}
		};
	}
}

public class DerivedContext<T> : Ability.Context where T : Ability
{
	public T derivedAbility;

	public DerivedContext(T ability, Wrestler abilityHolder) : base(ability, abilityHolder)
	{
		derivedAbility = ability;
	}
}

/// <summary>
/// Per-wrestler data an ability leaves on another wrestler (Wrestler.AddCookie/FindCookie).
/// </summary>
public class DerivedCookie<T> where T : Ability
{
	public Wrestler cookieHolder;

	public DerivedContext<T> abilityContext;

	public DerivedCookie(Wrestler cookieHolder, DerivedContext<T> abilityContext)
	{
		this.cookieHolder = cookieHolder;
		this.abilityContext = abilityContext;
	}
}
