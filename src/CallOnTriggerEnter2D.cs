/*
 * Raises onTriggerEnter2D with the other collider when this object's 2D trigger is entered.
 */
using System;
using UnityEngine;

public class CallOnTriggerEnter2D : MonoBehaviour
{
	public event Action<Collider2D> onTriggerEnter2D;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (onTriggerEnter2D != null)
		{
			onTriggerEnter2D(other);
		}
	}
}
