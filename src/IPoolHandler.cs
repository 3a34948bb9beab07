/*
 * Generic object pool: fetch, release, pre-create a count, and clear.
 */
using UnityEngine;

public interface IPoolHandler<T> {
	T GetObject();
	void ReleaseObject(T obj);
	void PreCreate(int count);
	void Clear();
}
