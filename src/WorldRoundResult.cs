/// <summary>
/// Old names of the round results, kept as constants of MetaGame.Round.ResultType.
/// </summary>
public static class WorldRoundResult
{
	public const MetaGame.Round.ResultType Incomplete = MetaGame.Round.ResultType.InProgress;
}
