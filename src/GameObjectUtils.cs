using System;
using UnityEngine;

/// <summary>
/// Helpers for making and finding GameObjects.
/// </summary>
public static class GameObjectUtils
{
	/// <summary>
	/// A new GameObject named name under parent (null: a root), carrying the extra components and
	/// then T, which is returned.
	/// </summary>
	public static T InstantiateWithComponent<T>(string name, Transform parent = null, params Type[] extraComponents) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		foreach (Type type in extraComponents)
		{
			go.AddComponent(type);
		}
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A copy of prefab under parent, and its T component.
	/// </summary>
	public static T InstantiateGetComponent<T>(GameObject prefab, Transform parent) where T : Component
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab);
		go.transform.SetParent(parent, false);
		return go.GetComponent<T>();
	}

	/// <summary>
	/// The first descendant of root named name, searching depth first; null when there is none.
	/// </summary>
	public static Transform FindRecursively(Transform root, string name)
	{
		foreach (Transform child in root)
		{
			if (child.name == name)
			{
				return child;
			}
			Transform found = FindRecursively(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Every active T in the scene.
	/// </summary>
	public static T[] All<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
	}
}
