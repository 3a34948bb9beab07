/// <summary>
/// Old names of the arena's minigame modes: the tournament is the mode run alongside Simulation.
/// </summary>
public static class Minigames
{
	public static class Mode
	{
		public const Arena.Mode Tournament = Arena.Mode.SPARAO;
	}
}
