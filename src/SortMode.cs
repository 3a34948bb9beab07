/// <summary>
/// Sort key choices; ByGameObject is explicitly 0 and the rest follow.
/// </summary>
public enum SortMode {
    ByGameObject=0,
    ById,
    ByCreationTime
}
