/*
 * Pools clones of one prefab and hands out the component T found on each clone. Created clones get
 * pool set to this handler. Handing one out activates and invigorates it; releasing it
 * deactivates, hibernates and unparents it before the base pushes it onto the stack.
 */
using UnityEngine;

public class PrefabPoolHandler<T> : PoolHandlerBase<T> 
    where  T : Component, PrefabPoolHandler<T>.IPooledGameObject
{
	public interface IPooledGameObject
	{
		PrefabPoolHandler<T> pool { get; set; }
		void Invigorate();
		void Hibernate();
	}

    private GameObject prefab;

    public PrefabPoolHandler(GameObject prefab)
    {
        this.prefab = prefab;
    }

    public override void Clear()
    {
        base.Clear();
    }

    protected override T Create()
    {
        GameObject obj = GameObject.Instantiate (prefab) as GameObject;
        // Copying the prefab's name keeps Unity's "(Clone)" suffix off pooled objects.
        obj.name = prefab.name;
        T comp = obj.GetComponent<T>();
        if(comp == null)
        {
            Debug.LogError("Pooled prefabs must include PooledPrefab component");
        }
        comp.pool = this;
        return comp;
    }

    protected override void Initialise(T obj)
    {
        obj.gameObject.SetActive(true);
        obj.Invigorate ();
    }

    public override void ReleaseObject (T obj)
    {
        obj.gameObject.SetActive(false);
        obj.Hibernate ();
        obj.transform.SetParent(null, true);
        base.ReleaseObject(obj);
    }
}
