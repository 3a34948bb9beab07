/*
 * Holds when the player has enough power for the selected bout.
 */
using UnityEngine;

public class RequiredPotentialTeamPowerCondition : TutorialCondition
{
    public override bool IsMet
    {
        get
        {
            // With no bout selected, the requirement falls back to zero.
            int minSquadPower = (SquadSelection.boutDef != null ? SquadSelection.boutDef.minSquadPower : 0);
            return MetaGame.player.HasEnoughPower(minSquadPower);
        }
    }
}
