/*
 * When OnAnimationComplete is called, it deactivates the game object if disableOnComplete is set,
 * then invokes onComplete if one is assigned.
 */
using System;
using UnityEngine;

public class Stinger : MonoBehaviour
{
	public Action onComplete;
	
	public bool disableOnComplete = true;
	
	public Animator animator;
	
	private void Start()
	{
	}

	private void Update()
	{
	}

	public void OnAnimationComplete()
	{
		if (this.disableOnComplete)
		{
			base.gameObject.SetActive(false);
		}
		if (this.onComplete != null)
		{
			this.onComplete();
		}
	}
}
