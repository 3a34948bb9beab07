/*
 * Holds when the selected bout's restriction equals the configured restriction.
 */
using UnityEngine;

public class BoutRestrictionCondition : TutorialCondition
{
    public BoutRestriction restriction;

    public override bool IsMet
    {
        get { return SquadSelection.boutDef.restriction == restriction; }
    }
}
