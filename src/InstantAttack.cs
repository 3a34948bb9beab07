/// <summary>
/// An attack that is carried out whole in one PerformAttack call.
/// </summary>
public abstract class InstantAttack : AttackBase, IInstantAttack {
    public abstract void PerformAttack (Wrestler attacker, Wrestler.DamageType specialType, Ability.Context abilityContext);
}
