/*
 * Shows a pulled wrestler's name and tier panel. The card overload first fills both from the
 * definition, then sets the panel again from the card.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaStingerWrestlerInfo : MonoBehaviour
{
    public Text wrestlername;

    public TierAlignmentPanel tierAlignmentPanel;

    public void SetWrestler(WrestlerCard w)
    {
        SetWrestler(w.def);
        tierAlignmentPanel.SetWrestler(w, false);
    }

    public void SetWrestler(WrestlerDef wdef)
    {
        TextDef.Apply(wrestlername, wdef.nameEn);
        tierAlignmentPanel.SetWrestler(wdef, false);
    }
}
