/// <summary>
/// Holds only when the selected tag team has exactly three slots and none is empty.
/// </summary>
public class HasFullRoster : TutorialCondition
{
    public override bool IsMet
    {
        get {return MetaGame.player.selectedTagTeam.wrestlers.Length == 3 &&
                    MetaGame.player.selectedTagTeam.wrestlers[0] != null &&
                    MetaGame.player.selectedTagTeam.wrestlers[1] != null &&
                    MetaGame.player.selectedTagTeam.wrestlers[2] != null; }
    }
}
