/*
 * Shows a wrestler's promotion state. It switches on either the incomplete or the complete object
 * set, depending on whether the max tier was reached, and sets the current wrestler. When the max
 * tier has not been reached, it also previews the puck sprite with stars for the next tier.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromotionPreview : MonoBehaviour {
    public GameObject[]  promoIncompleteItems;
    public GameObject[]  promoCompleteItems;
    public WrestlerContainer currentWrestler;
    public Image         previewWrestler;
    public Image[]       previewTierStars;

    public void SetWrestler(WrestlerCard w, bool reachedMaxTier) {
        for (int i = 0; i < promoIncompleteItems.Length; i++) {
            promoIncompleteItems[i].SetActive(!reachedMaxTier);
        }
        for (int i = 0; i < promoCompleteItems.Length; i++) {
            promoCompleteItems[i].SetActive(reachedMaxTier);
        }

        currentWrestler.SetWrestler(w, false);
        if (!reachedMaxTier) {
            previewWrestler.sprite = w.def.GetSprite(WrestlerSpriteType.Puck);
            // The preview shows one star more than the current tier, for the tier after promotion.
            SetStars(previewTierStars, w.def.tier + 1);
        }
    }

    /// <summary>
    /// Shows the first tier stars and hides the rest. With tier 3 and five images, indices 0 to 2
    /// are shown and 3 and 4 are hidden; a tier above the array length shows every star.
    /// </summary>
    void SetStars(Image[] stars, int tier) {
        for (int i = 0; i <  stars.Length; i++) {
            int t = i + 1;
            stars[i].gameObject.SetActive(t <= tier);
        }
    }
}
