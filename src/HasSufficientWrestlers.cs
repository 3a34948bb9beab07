/*
 * Holds when the count of the player's wrestlers that are not knocked out reaches the required
 * number.
 */
using UnityEngine;

public class HasSufficientWrestlers : TutorialCondition
{
    public int numAvailableWrestlersRequired;

    public override bool IsMet
    {
        get
        {
            int numAvailableWrestlers = 0;

            foreach (WrestlerCard w in MetaGame.player.wrestlers)
            {
                if (!w.knockedOut)
                    numAvailableWrestlers++;
            }

            // A requirement of zero or less always holds, even with no wrestlers.
            return numAvailableWrestlers >= numAvailableWrestlersRequired;
        }
    }
}
