/// <summary>
/// The physics layers. Default holds the wrestlers, Arena the ring's walls and fixtures, UI the
/// on-screen panels that speech bubbles avoid; Disposal and OutOfRing take wrestlers out of play.
/// </summary>
public static class LayerUtils
{
	public const int LayerDefault = 0;
	public const int LayerUI = 5;
	public const int LayerArena = 8;
	public const int LayerPickups = 9;
	public const int LayerThrown = 10;
	public const int LayerDisposal = 11;
	public const int LayerOutOfRing = 12;

	/// <summary>
	/// What blocks a path between two wrestlers: other wrestlers and the arena's fixtures.
	/// </summary>
	public const int ObstructionLayerMask = (1 << LayerDefault) | (1 << LayerArena);
}
