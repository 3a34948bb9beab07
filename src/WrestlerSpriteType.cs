/// <summary>
/// Wrestler sprite type.
/// </summary>
public enum WrestlerSpriteType {
	Puck,
	FullBody
}
