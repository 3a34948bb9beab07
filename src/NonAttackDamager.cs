/*
 * Base for damage sources that are not wrestler attacks. Damage fills a pooled damage message with
 * no attacker, this object as the attack and the NonAttack type, applies it, and returns it to the
 * pool. GetParticles picks an effect from gradatedParticles by damage fraction.
 */
using UnityEngine;

public abstract class NonAttackDamager : MonoBehaviour, IAttack
{
    public ParticleSystem[] gradatedParticles;

    protected void Damage(WrestlerHealth wh, float damage, AudioSequence audio, Vector3 attackPos)
    {
        WrestlerHealth.DamageMessage fromPool = WrestlerHealth.DamageMessage.GetFromPool();
        fromPool.amount = damage;
        fromPool.attacker = null;
        fromPool.attack = this;
        fromPool.damageType = Wrestler.DamageType.NonAttack;
        fromPool.attackIdx = 0;
        fromPool.impactAudio = audio;
        fromPool.isAoE = false;
        fromPool.attackPos = new Vector3?(attackPos);
        wh.ApplyDamage(fromPool);
        // The message goes back to the pool as soon as ApplyDamage returns, ready for reuse.
        fromPool.ReturnToPool();
    }

    public abstract string AttackName
    {
        get;
    }

    public virtual string AttackId
    {
        get
        {
            return null;
        }
    }

    public virtual bool IsUsableByBoss
    {
        get
        {
            return false;
        }
    }

    public float gradatedParticlesMaxDamageFraction = 0.5f;

    public ParticleSystem GetParticles(float damageFraction)
    {
        if (gradatedParticles == null || gradatedParticles.Length == 0)
        {
            return null;
        }
        // Splits 0 to gradatedParticlesMaxDamageFraction into equal bands. With max 0.5 and 5
        // systems, each band is 0.1, so a fraction of 0.25 picks index 2 and higher fractions
        // clamp to the last index.
        float num = gradatedParticlesMaxDamageFraction / gradatedParticles.Length;
        int num2 = Mathf.Clamp((int)(damageFraction / num), 0, gradatedParticles.Length - 1);
        return gradatedParticles[num2];
    }

    public ParticleSystem[] GetAllParticles()
    {
        return gradatedParticles;
    }
}
