using System;
using UnityEngine;

/// <summary>
/// Raises onEvent when an animation event on this object's clip calls OnAnimationEvent.
/// </summary>
public class CallOnAnimationEvent : MonoBehaviour
{
	public event Action onEvent;

	void OnAnimationEvent()
	{
		if (onEvent != null)
		{
			onEvent();
		}
	}
}
