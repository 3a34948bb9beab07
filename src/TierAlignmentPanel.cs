/*
 * Shows a wrestler's alignment icon and name, its tier number and tier name, and a row of star
 * images. The WrestlerDef overload uses the def's original alignment. The WrestlerCard overload
 * calls it first and then overwrites the icon and text with the card's current alignment.
 */
using UnityEngine;
using UnityEngine.UI;



using WrestlerDie;

public class TierAlignmentPanel : MonoBehaviour
{
    public Text alignment;

    public Image alignmentIcon;
    public Sprite[] alignmentIcons;

    public Image[] stars;
    public Sprite fullStar;
    public Sprite emptyStar;

    public Text tier;
    public Text tierName;

    public void SetWrestler(WrestlerCard w, bool showMaxTier)
    {
        SetWrestler(w.def, showMaxTier);

        alignmentIcon.sprite = alignmentIcons[(int)w.alignment];
        TextDef.Apply(alignment, w.alignment.ToString().ToUpper());
    }

    public void SetWrestler(WrestlerDef wdef, bool showMaxTier)
    {
        // The alignment enum value indexes alignmentIcons. The tier name casts tier - 1, so tier 1
        // maps to WrestlerTier value 0.
        alignmentIcon.sprite = alignmentIcons[(int)wdef.originalAlignment];
        TextDef.Apply(tier, string.Format("TIER <color=#FFFFFF>{0}</color>", wdef.tier));
        TextDef.Apply(alignment, wdef.originalAlignment.ToString().ToUpper());
        TextDef.Apply(tierName, ((WrestlerTier)(wdef.tier - 1)).ToString().ToUpper());
        
        if (showMaxTier) {
            SetStars(wdef.tier, wdef.maxTier);
        } else {
            SetStars(wdef.tier);
        }
    }

    /// <summary>
    /// Shows maxTier stars with the first tier of them full, e.g. tier 2 with maxTier 5 gives two
    /// full and three empty stars.
    /// </summary>
    void SetStars(int tier, int maxTier)
    {
        for (int i = 0; i < stars.Length; ++i) {
            stars[i].gameObject.SetActive(i < maxTier);

            if (i < maxTier)
                stars[i].sprite = (i <= tier - 1) ? fullStar : emptyStar;
        }
    }

    /// <summary>
    /// Shows exactly tier stars, all of them full.
    /// </summary>
    void SetStars(int tier)
    {
        for (int i = 0; i < stars.Length; ++i) {
            stars [i].gameObject.SetActive(i < tier);

            stars [i].sprite = fullStar;
        }
    }
}
