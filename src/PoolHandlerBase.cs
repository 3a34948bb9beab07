/*
 * Stack-based pool: GetObject pops a released item or creates one when the stack is empty,
 * initialising it either way, and ReleaseObject pushes items back for reuse.
 */
using System.Collections.Generic;

public abstract class PoolHandlerBase<T> : IPoolHandler<T>
{
    private Stack<T> _pool;

    protected Stack<T> pool
    {
        get
        {
            if (_pool == null)
            {
                _pool = new Stack<T>();
            }

            return _pool;
        }
    }

    protected abstract void Initialise(T obj);
    protected abstract T Create();

    public T GetObject()
    {
        T obj = default(T);
        
        if (pool.Count > 0)
        {
            obj = pool.Pop();
            Initialise (obj);
        }

        // Reached when the stack was empty, since obj is still default; a null popped from the
        // stack is replaced by a new item as well.
        if (obj == null)
        {
			obj = Create ();
			Initialise (obj);
        }    

        return obj;
    }

    public virtual void ReleaseObject (T obj)
    {
        pool.Push(obj);
    }

    public virtual void Clear()
    {
        pool.Clear();
    }

    public void PreCreate(int count)
    {
        int startingCount = pool.Count;
        // Tops the pool up to count: with 3 pooled and count 5, it creates 2; it creates none when
        // count is at or below the pool size.
        for (int i = startingCount; i < count; ++i)
        {
          T obj = Create();
          ReleaseObject(obj);
        }
    }
}
