/*
 * Keeps a two-way map between game objects and integer ids so that recorded events can refer to
 * objects by number. Register hands out ids from a static counter that every registry shares. The
 * explicit-id overload raises that counter to at least the given id, so later automatic ids land
 * above it. GetId registers an unseen object on demand and returns -1 for null.
 */
using UnityEngine;
using System.Collections.Generic;

public class AddressableObjectRegistry 
{
	private Dictionary<int, GameObject> addressableObjects;
	private Dictionary<GameObject, int> addressableObjectIds;

	public AddressableObjectRegistry()
	{
		addressableObjects = new Dictionary<int, GameObject>();
		addressableObjectIds = new Dictionary<GameObject, int>();
	}
	
	/// <summary>
	/// Static, so ids keep rising across all registry instances. Given ids 1 to 5, the next
	/// automatic id is 6.
	/// </summary>
	public static int idSeq = 0;
	
	public int Register(GameObject obj)
	{
		addressableObjectIds[obj] = ++idSeq;
		addressableObjects[idSeq] = obj;
		return idSeq;
	}

	public void Register(GameObject obj, int id)
	{
		addressableObjectIds[obj] = id;
		addressableObjects[id] = obj;
		if (idSeq < id)
			idSeq = id;
	}

	public GameObject GetObject(int id)
	{
		GameObject ret;
		if (!addressableObjects.TryGetValue(id, out ret))
			return null;
		return ret;
	}

	public T Get<T>(int id) where T : Component
	{
		GameObject obj = GetObject(id);
		if (obj == null) return null;
		return obj.GetComponent<T>();
	}

	public int GetId(GameObject obj)
	{
		int id = -1;
		if (obj && !addressableObjectIds.TryGetValue(obj, out id))
			id = Register(obj);

		return id;
	}

	public int GetId<T>(T obj) where T : Component
	{
		return obj ? GetId(obj.gameObject) : -1;
	}
}
