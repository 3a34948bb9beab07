/*
 * Attack that resolves in one PerformAttack call, unlike IBumpAttack's stateful flow.
 */
using UnityEngine;

public interface IInstantAttack : IAttack {
	void PerformAttack(Wrestler  attacker, Wrestler.DamageType damageType, Ability.Context abilityContext);
}
