using UnityEngine;

/// <summary>
/// A condition that is met when the wrestler at 'index' in the selected tag team is knocked out.
/// If isFirstKoed is set, it is only met if none of the wrestlers before it are knocked out.
/// </summary>
public class WrestlerKoed : TutorialCondition
{
    public int index;
    public bool isFirstKoed = true;

    public override bool IsMet
    {
        get
        {
            if (isFirstKoed) {
                // Only slots before index are checked, and index must be inside the wrestlers
                // array. Empty (null) slots count as not knocked out.
                for (int i = 0; i < index; ++i) {
                    WrestlerCard wrestler = MetaGame.player.selectedTagTeam.wrestlers[i];
                    if (wrestler != null && wrestler.knockedOut) {
                        return false;
                    }
                }
            }

            WrestlerCard wrestler2 = MetaGame.player.selectedTagTeam.wrestlers[index];
            return wrestler2 != null && wrestler2.knockedOut;
        }
    }
}
