/*
 * Returns its SimplePooledObject to the owning pool when OnAnimationComplete is invoked; the
 * component is found once in Awake.
 */
using UnityEngine;

public class ReturnToPoolOnAnimationComplete : MonoBehaviour
{
  private SimplePooledObject _pooledObject;
  
	public void Awake()
	{
    if(_pooledObject == null)
    {
      _pooledObject = this.GetComponent<SimplePooledObject>();
      if(_pooledObject == null)
      {
        Debug.LogError(this, "Expected to find PooledObject");
      }
    }
	}

  public void OnAnimationComplete()
  {
    _pooledObject.pool.ReleaseObject(_pooledObject);
  }
}
