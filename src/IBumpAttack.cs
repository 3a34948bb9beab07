/*
 * Extends IAttack for attacks started from a fling: StartAttack returns a state object, which the
 * other calls take back in to handle collisions, update, boost, adjust damage or abort.
 */
using UnityEngine;

public interface IBumpAttack : IAttack {
	IBumpAttackState StartAttack(Wrestler attacker, Vector2 flingVector, Ability.Context abilityContext);
	void HandleCollision(IBumpAttackState state, Wrestler attacker, Wrestler collidee, Collision2D collision);

	bool UpdateState(IBumpAttackState state);
	bool Boost(IBumpAttackState istate, float factor);
	bool AdjustDamage(IBumpAttackState istate, float factor);
	void Abort(IBumpAttackState state);
	
	float MaxSpeed(Wrestler attacker);
}
