/*
 * Maps each prefab to one lazily created PrefabPoolHandler, so callers asking for the same prefab
 * share a pool. The non-generic manager fixes the pooled component to SimplePooledObject. The
 * generic one does the same for any qualifying T, and each closed type is its own singleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabPoolManager : SingletonClass<PrefabPoolManager>
{
  private Dictionary<GameObject, IPoolHandler<SimplePooledObject>> prefabPools
  {
    get { return _prefabPools; }
  }
  
  private Dictionary<GameObject, IPoolHandler<SimplePooledObject>> _prefabPools;
  
  public IPoolHandler<SimplePooledObject> GetPool(GameObject prefab)
  {
    if (!prefabPools.ContainsKey(prefab)) {
		IPoolHandler<SimplePooledObject> newHandler = new PrefabPoolHandler<SimplePooledObject>(prefab);
	   	prefabPools[prefab] = newHandler;
	   	return newHandler;
    } else {
		return prefabPools [prefab];
    }
  }

  /// <summary>
  /// SingletonClass.instance calls Setup right after construction, so the dictionary exists before
  /// GetPool is reached through instance.
  /// </summary>
  protected override void Setup()
  {
    _prefabPools = new Dictionary<GameObject, IPoolHandler<SimplePooledObject>>();
  }
}

public class PrefabPoolManager<T> : SingletonClass<PrefabPoolManager<T>>
  where T : Component, PrefabPoolHandler<T>.IPooledGameObject
{
    private Dictionary<GameObject, IPoolHandler<T>> prefabPools
        { get { return _prefabPools; } }

    private Dictionary<GameObject, IPoolHandler<T>> _prefabPools;

    public IPoolHandler<T> GetPool(GameObject prefab)
    {
      if (!prefabPools.ContainsKey(prefab)) {
        IPoolHandler<T> newHandler = new PrefabPoolHandler<T>(prefab);
        prefabPools[prefab] = newHandler;
        return newHandler;
      } else {
        return prefabPools [prefab];
      }
    }

    protected override void Setup()
    {
        _prefabPools = new Dictionary<GameObject, IPoolHandler<T>>();
    }
}
