/*
 * One row in the belts list: sets the tier icon and name, shows the wrestler holding the belt only
 * when one is given, and sends clicks back to the owning BeltsOverview.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeltItem : MonoBehaviour
{
    public Text title;
    public Image beltIcon;
    public Sprite[] beltIcons;
    
    public BeltsOverview beltsOverview;
    public BeltDef beltDef;

    public WrestlerContainer wrestlerContainer;

    public void SetBelt (BeltDef def, WrestlerCard w)
    {
        // Tier is 1-based, so beltIcons needs one sprite per tier, starting at tier 1.
        beltIcon.sprite = beltIcons[def.tier - 1];
        title.text = def.name;
        beltDef = def;

        WrestlerCard card = w;
        if (card == null)
        {
            wrestlerContainer.gameObject.SetActive(false);
        }
        else
        {
            wrestlerContainer.gameObject.SetActive(true);
            wrestlerContainer.SetWrestler (card, true);
        }
    }

    public void OnClick()
    {
        beltsOverview.OnClick(this);
    }
}
