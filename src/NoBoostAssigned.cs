/// This condition checks if the player's wrestlers
/// have any boosts assigned to them, returning false
/// if any wrestler has a boost assigned to them.
/// No boost => return true;
public class NoBoostAssigned : TutorialCondition
{
    public override bool IsMet
    {
        get
        {
            foreach (WrestlerCard w in MetaGame.player.selectedTagTeam.wrestlers)
            {

                // Empty team slots are skipped.
                if (w == null) continue;

                if (w.consumable != null)
                    return false;   // A boost has been assigned, return false
            }

            return true; // No boosts found, return true
        }
    }
}
