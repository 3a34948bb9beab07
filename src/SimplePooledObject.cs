/// <summary>
/// Concrete pooled component that fills PooledObject's T with itself.
/// </summary>
public class SimplePooledObject : PooledObject<SimplePooledObject>
{
}
