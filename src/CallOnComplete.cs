using System;
using UnityEngine;

/// <summary>
/// Calls onComplete when its object is sent the OnComplete message.
/// </summary>
public class CallOnComplete : MonoBehaviour
{
	public Action onComplete;

	void OnComplete()
	{
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
