/// <summary>
/// Old name of the arena's modes, kept as constants so callers compare them with Arena.Mode.
/// </summary>
public static class ArenaMode
{
	public const Arena.Mode Default = Arena.Mode.Normal;
}
