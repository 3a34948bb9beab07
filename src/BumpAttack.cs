using UnityEngine;

/// <summary>
/// Base class for a melee attack that when launched will move a wrestler some distance before pausing.
/// </summary>
public abstract class BumpAttack : AttackBase, IBumpAttack
{
    public abstract IBumpAttackState StartAttack(Wrestler attacker, Vector2 flingVector, Ability.Context abilityContext);
	public abstract bool UpdateState(IBumpAttackState state);
	public abstract void Abort(IBumpAttackState istate);
	public abstract bool Boost(IBumpAttackState istate, float factor);
    public abstract bool AdjustDamage(IBumpAttackState istate, float factor);
    public abstract float MaxSpeed(Wrestler attacker);

	/// <summary>
	/// Wrestlers with no hit points left do not raise onBump.
	/// </summary>
	public virtual void HandleCollision(IBumpAttackState istate, Wrestler attacker, Wrestler collidee, Collision2D collision)
	{
		if (collidee.health.hitPoints <= 0)
			return;

		// Notify anyone that wants to know about it...
		if (istate != null && istate.onBump != null)
		{
			istate.onBump(attacker, collidee, collision);
		}
	}
}
