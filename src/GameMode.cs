/// <summary>
/// Old name of the arena's modes: the single-player game is the normal arena mode.
/// </summary>
public static class GameMode
{
	public const Arena.Mode Single = Arena.Mode.Normal;
}
