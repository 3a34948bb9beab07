/*
 * Component that lets a pool notify its object: Invigorate and Hibernate forward to optional
 * callbacks, and pool holds the owning handler so the object can release itself.
 */
using System;
using UnityEngine;

public class PooledObject<T> : MonoBehaviour, PrefabPoolHandler<T>.IPooledGameObject
	where T : Component, PrefabPoolHandler<T>.IPooledGameObject
{
	public PrefabPoolHandler<T> pool { get; set; }
	public Action<PooledObject<T>> onInvigorate;
	public Action<PooledObject<T>> onHibernate;

	public void Invigorate()
	{
		if(onInvigorate != null)
		{
			onInvigorate(this);
		}
	}

	public void Hibernate()
	{
		if(onHibernate != null)
		{
			onHibernate(this);
		}
	}
}
