/// <summary>
/// Holds when the player meets the boost requirement.
/// </summary>
public class HasBoostUnlocked : TutorialCondition
{
    public override bool IsMet
    {
        get
        {
            return MetaGame.player.MeetsRequirementForBoost();
        }
    }
}
