using System;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods on engine types.
/// </summary>
public static class UnityExtensions
{
	/// <summary>
	/// The first component of the object that implements the interface T, or null.
	/// </summary>
	public static T GetInterfaceComponent<T>(this GameObject go) where T : class
	{
		foreach (Component component in go.GetComponents<Component>())
		{
			T found = component as T;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	public static Transform FindRecursively(this Transform t, string name)
	{
		return GameObjectUtils.FindRecursively(t, name);
	}

	/// <summary>
	/// Calls action on every descendant, depth first (not on t itself).
	/// </summary>
	public static void EachDescendent(this Transform t, Action<Transform> action)
	{
		foreach (Transform child in t)
		{
			action(child);
			child.EachDescendent(action);
		}
	}

	public static void TweenTo(this Transform t, Vector3 position, float duration)
	{
		HOTween.To(t, duration, new TweenParms().Prop("position", position));
	}

	/// <summary>
	/// Fades the graphic's colour to alpha over duration seconds, then calls onComplete.
	/// </summary>
	public static void TweenAlphaTo(this Graphic g, float alpha, float duration, Action onComplete)
	{
		Color c = g.color;
		HOTween.To(g, duration, new TweenParms().Prop("color", new Color(c.r, c.g, c.b, alpha)).OnComplete(() =>
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}));
	}
}
