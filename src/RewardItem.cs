/*
 * Shows a single reward as an icon and an amount. Gold maps to premiumIcon, Cash to softIcon, and
 * Fans and XP to their own sprites; any other type leaves the icon with a null sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour {

    public Image icon;
    public Text amount;
    public Sprite premiumIcon;
    public Sprite softIcon;
    public Sprite xpIcon;
    public Sprite fansIcon;

    public void SetReward(RewardType rtype, int value)
    {
        icon.sprite = GetIconForType(rtype);
        // The value is written as a plain integer, so 250 shows as "250".
        amount.text = string.Format("{0}", value);
    }

    private Sprite GetIconForType(RewardType rtype)
    {
        if (rtype == RewardType.Gold)
        {
            return premiumIcon;
        } else if (rtype == RewardType.Cash)
        {
            return softIcon;
        } else if (rtype == RewardType.Fans)
        {
            return fansIcon;
        } else if (rtype == RewardType.XP)
        {
            return xpIcon;
        }
        return null;
    }

}
