/// <summary>
/// Only named by the editor alias in SimulationMenu; nothing uses it.
/// </summary>
public class Rng
{
}
