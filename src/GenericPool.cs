/*
 * Adapts PoolHandlerBase to caller-supplied delegates: creator makes new items, initialiser runs
 * on every handout, and the optional releaser runs before an item is pushed back.
 */
using System;

public class GenericPool<T> : PoolHandlerBase<T>
{
    private Action<T> _initialiser;
    private Func<T> _creator;
    private Action<T> _releaser;

    public GenericPool(Action<T> initialiser, Func<T> creator, Action<T> releaser = null)
    {
        _initialiser = initialiser;
        _creator = creator;
        _releaser = releaser;
    }
  
    protected override void Initialise(T obj)
    {
        _initialiser(obj);
    }

    protected override T Create()
    {
        return _creator();
    }

    public override void ReleaseObject(T obj)
    {
		if(_releaser != null) {
        	_releaser(obj);
		}
        base.ReleaseObject(obj);
    }
}
