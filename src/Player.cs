/// <summary>
/// Old name of PlayerProfile, only named by the editor alias in SimulationMenu; nothing uses it.
/// </summary>
public class Player
{
}
