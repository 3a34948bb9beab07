using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fixed-capacity pool of particle systems made from one prefab. _systems[0.._availCount) holds
/// recycled systems ready for reuse, and _count is how many have been instantiated in total.
/// </summary>
public class ParticleCache
{
  #region Instance variables

  GameObject _prefab;
  GameObject _prefabLowspec;
  int _maxCount, _count, _availCount;
  bool _noParticleSystem;
	bool _persistent;
  
  // Arrays to cache particle systems
  private ParticleSystem[] _systems;
  List<ParticleSystem> _spawnedSystems;

    #endregion

    #region Static cache support

	static Dictionary<GameObject, ParticleCache> cacheHolder;

  public static ParticleCache CacheForPrefab(ParticleSystem prefabParticles, int maxCount = 10)
  {
    return CacheForPrefab(prefabParticles.gameObject, maxCount);
  }

  /// <summary>
  /// One shared, persistent cache per prefab. On later calls maxCount is ignored and the existing
  /// cache is returned.
  /// </summary>
  public static ParticleCache CacheForPrefab(GameObject prefab, int maxCount)
  {
    ParticleCache ret = null;
    
    if(cacheHolder == null)
			cacheHolder = new Dictionary<GameObject, ParticleCache>();
    
    if(cacheHolder.ContainsKey(prefab))
		{
      ret = cacheHolder[prefab];
		}
    else
			cacheHolder[prefab] = ret = new ParticleCache(prefab, null, maxCount, maxCount, true);
    
    return ret;
  }

    #endregion
	
    #region Constructor
	
	public ParticleCache(GameObject prefab, GameObject prefabLowspec, int maxCount, int preInstantiateCount = 0, bool persistent = false)
	{
		_persistent = persistent;

    _prefab = prefab;
    _prefabLowspec = prefabLowspec;

    // With no prefab at all, Spawn always returns null but still runs the recycle callback.
    if(_prefab == null && _prefabLowspec == null)
    {
      _noParticleSystem = true;
      return;
    }

    _noParticleSystem = false;

    // It appears that deactivating the prefab keeps it from continuing to render and use CPU when its awake and active in the original scene.
    if(_prefab)
		  _prefab.SetActive(false);
    if(_prefabLowspec != null)
      _prefabLowspec.SetActive(false);
    
    _maxCount = maxCount;
    
    // Initialize our arrays
    _systems = new ParticleSystem[maxCount];
    _spawnedSystems = new List<ParticleSystem>();
    
    // Each pre-made system is placed in the next free slot by PreRecycle. For example, with 3
    // pre-made, slots 0, 1 and 2 are filled and _availCount ends at 3.
    while(preInstantiateCount-- > 0)
    {
			ParticleSystem ps = Spawn(Vector3.zero, Quaternion.identity, false, false);

			if(ps != null)
				PreRecycle(ps);
    }
    
    // PreRecycle leaves _availCount at 0, so the available count is restored here from the number
    // actually made.
    _availCount = _count;
    
    // Reactivate the prefab so it will be picked up by an auto-pool manager
    if(_prefab)
		  _prefab.SetActive(true);
    if(_prefabLowspec != null)
      _prefabLowspec.SetActive(true);
  }

    #endregion

    #region Public interface
  
  internal ParticleSystem Spawn(Vector3 pos, Quaternion rot, bool autoRecycle = true, bool autoPlay = true, System.Action recycleCallback = null)
  {
    if(_count == 0 && _maxCount == 0)
      Debug.LogErrorf("ParticleCache: Particle cache doesn't look initialized!");

    if(_noParticleSystem)
    {
      if(autoRecycle && recycleCallback != null)
        recycleCallback();

      return null;
    }
    
    ParticleSystem ret = null;
    bool existing = false;
    
    if(_availCount > 0)
    {
      // The slot may hold a system that has since been destroyed. In that case a new one is
      // instantiated in its place.
      ret = _systems[--_availCount];
      
      if(ret)
      {
        ret.transform.rotation = rot;
        ret.transform.position = pos;

        existing = true;
      }
    }
    
    if(!existing)
    {
      // Destroyed systems compare equal to null in Unity. Removing them frees capacity. i is
      // stepped back so the entry shifted into index i is not skipped.
      if(_count >= _maxCount)
      {
        // Here's the awkward situation. The cache is full, and they're all out in the world somewhere, but we can't arbitrarily take one.
        // We drop every destroyed system from our tracked list, thereby allowing new objects to be created and take their place.
        
        for(int i=0; i < _spawnedSystems.Count; i++)
        {
          if(_spawnedSystems[i] == null)
          {
            _count -= 1;
            _spawnedSystems.RemoveAt(i);
            i -= 1;
          }
        }
      }
      
      if(_count < _maxCount)
      {
        _count++;
        
        // Temporary but VERY careful measures: Disable the prefab before instantiating
        GameObject p = _prefab;
        // The clone copies the prefab's inactive state, so it starts inactive and is switched on
        // only after it has been positioned and configured.
        p.SetActive(false);

        // And now, the quite usual:

        GameObject go = (GameObject)GameObject.Instantiate(p, pos, rot);

        p.SetActive(true);
        
				ret = go.GetComponent<ParticleSystem>();

				// A prefab without a ParticleSystem turns the whole cache into a no-op from then
				// on.
				if(ret == null)
					_noParticleSystem = true;
				else if(_persistent)
					GameObject.DontDestroyOnLoad(ret);
      }
    }
    
    if(ret != null)
    {
      if(autoRecycle)
      {
        // Recycles after one duration of game time. The check guards against a system destroyed in
        // the meantime.
        EventUtils.CallAfter(ret.duration, false, () => {
					if(ret)
					{
						ret.Stop();
						this.Recycle(ret);
					}

					if(recycleCallback != null)
						recycleCallback();
        });
      }
      
      if(autoPlay)
        ret.Play();
        
      // Called after Play, so autoPlay systems are activated already playing.
      ret.gameObject.SetActive(true);
    }
    else
    {
      if(autoRecycle && recycleCallback != null)
        recycleCallback();
    }
    
    // Track all live systems so that if something is reloading the scene and doesn't properly clean up we don't lose track of particle systems and the max count isn't decimated.
    if(ret)
      _spawnedSystems.Add(ret);
    
    return ret;
  }
  
  internal void Recycle(ParticleSystem sys)
  {
    AddToAvailable(sys, false);
  }

    #endregion
    
    #region Utilities

  /// <summary>
  /// Deactivates and unparents the system so that destroying its last parent does not take the
  /// pooled system with it.
  /// </summary>
  private void AddToAvailable(ParticleSystem sys, bool newParticle)
  {
    sys.gameObject.SetActive(false);
    sys.transform.SetParent(null, true);

    if(!newParticle && !_spawnedSystems.Contains(sys))
      Debug.LogErrorf(sys, "ParticleCache: Recycling {0}, but it was already recycled (or never spawned)", sys);
    
    _systems[_availCount++] = sys;
    _spawnedSystems.Remove(sys);
  }
  
  private void PreRecycle(ParticleSystem sys)
  {
    // ensure that it gets added to the end, regardless of spawn status
    _availCount = _count-1;
    
    AddToAvailable(sys, true);
    
    _availCount = 0;
  }
  
    #endregion

    #region Properties
  
  public GameObject prefab
  {
    get { return _prefab; }
  }

    #endregion
}
