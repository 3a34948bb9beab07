/*
 * Shows a popup for one belt, with its title localized and its icon picked by tier; tier 1 maps to
 * the first sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeltDialog : PopupDialog
{
    public Text beltTitle;
    public Sprite[] beltIcons;
    public Image beltIcon;

    public void Show(BeltDef def, Callback onAccept)
    {
        Show(null, null, onAccept);
        
        if (def != null)
        {
            TextDef.Apply(beltTitle, def.name);
            beltIcon.sprite = beltIcons[def.tier - 1];
        }
    }
}
