/*
 * Holds when the player has reached a bout of the given type. It checks either the unlocked
 * progress or the currently selected bout, depending on useSelectedBout.
 */
using UnityEngine;

public class HasReachedBout : TutorialCondition
{
    public BoutType boutType;
    public int matchId = 1;
    public int boutId = 1;

    // Whether to use the currently selected bout (true) or the highest cleared
    // bout (false).
    public bool useSelectedBout = true;

    public override bool IsMet
    {
        get
        {
            BoutDef selectedBout = SquadSelection.boutDef;

            if (!useSelectedBout)
            {
                // The configured IDs are one-based, so one is subtracted from each before the
                // unlock check.
                return MetaGame.player.HasUnlockedBout(boutType, matchId - 1, boutId - 1);
            }
            else
            {
                if (selectedBout == null)
                    return false;

                if (selectedBout.type != boutType)
                    return false;

                // Only type and bout index are compared here. With boutId 3, a selected bout index
                // of 2 or higher passes.
                return selectedBout.boutId >= (boutId - 1);
            }
        }
    }
}
