public class InsufficientTeamPowerCondition : TutorialCondition
{
	public SquadSelection squadSelection;
	public override bool IsMet
	{
		get
		{
			TagTeamCard team = MetaGame.player.selectedTagTeam;
			//hide this tutorial step when the consumable warning is shown
			if (squadSelection.WillShowConsumableWarning)
				return false;

			// Only a power strictly below the bout's minimum counts as insufficient.
			return team.combinedPowerWithBonus < SquadSelection.boutDef.minSquadPower;
		}
	}
}
