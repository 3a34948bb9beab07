using UnityEngine;
using UnityEngine.UI;

public class DamageNumber : MonoBehaviour {
    public Text[] labels;
    public Image[] images;
    public string[] animationStates;
    public Color healColor = new Color(0.5f, 1f, 0.5f), 
      damageColor = new Color(1f, 0.5f, 0.5f),
      bonusColor = new Color(1f, 0.5f, 0f);
    public Color healImageColor = new Color(0.5f, 1f, 0.5f), 
      damageImageColor = new Color(1f, 0.5f, 0.5f),
      bonusImageColor = new Color(1f, 0.5f, 0f);
    public int damage;
    public bool isHeal;
    public bool isBonus;
    public Animator animator;
    public ReturnToPoolOnAnimationComplete returnToPoolOnAnimationComplete;
    public float gradatedMaxDamageFraction = 0.5f;
    
    /// <summary>
    /// damageFraction picks a style tier. With 3 labels and the 0.5 default, each tier spans about
    /// 0.167, so 0.2 picks tier 1 and anything from 0.5 up picks the last tier.
    /// </summary>
    public void SetDamage(int damage, bool isHeal, bool isBonus, float damageFraction) {

        // Before this fraction we show no gradation, after it we show extra gradation
        float gradatedSectionSize = gradatedMaxDamageFraction / labels.Length;
        // We clamp since damage can be over 100% so use the highest gradation if that is the case
        int gradatedIndex = Mathf.Clamp((int)(damageFraction / gradatedSectionSize), 0, labels.Length - 1);

        // Most of the time we get index 0 which will be the first element and most common animation
        var label = labels[gradatedIndex];
        var image = images[gradatedIndex];
        var animation = animationStates[gradatedIndex];

        this.damage = damage;
        this.isHeal = isHeal;
        this.isBonus = isBonus;

        // Heals show with "+", damage is shown negated.
        label.text = (isHeal ? "+" : "") + (isHeal ? damage : (-damage)).ToString();

        if (isHeal) {
            label.color = healColor;
        } else if (isBonus) {
            label.color = bonusColor;
        } else {
            label.color = damageColor;
        }

        if (isHeal) {
            image.color = healImageColor;
        } else if (isBonus) {
            image.color = bonusImageColor;
        } else {
            image.color = damageImageColor;
        }

        animator.Play(animation);
    }

    public void OnAnimationComplete() {
        returnToPoolOnAnimationComplete.OnAnimationComplete();
    }
}
