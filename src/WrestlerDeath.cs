/*
 * Exposes parameterless public methods that forward to delegates, passing the stored wrestler each
 * time. The flip, disappear and reenter handlers stay registered across calls. The
 * animation-complete, player-throw and object-throw handlers are one-shot: each is cleared before
 * it is invoked, so a handler that registers a new one during its own call keeps it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WrestlerDeath : MonoBehaviour
{
    /// <summary>
    /// Passed to every handler; nothing in this class assigns it.
    /// </summary>
    public Wrestler wrestler;
	
	public Action<Wrestler> onFlipComplete;
	public Action<Wrestler> onDisappearAnimationComplete;
	public Action<Wrestler> onReenterAnimationComplete;
	public Action<Wrestler> onAnimationCompleteOneShot;
	public Action<Wrestler> onPlayerThrowOneShot;
    public Action<Wrestler> onObjectThrowOneShot;
	
	public void FlipComplete()
	{
		if(onFlipComplete != null)
		{
			onFlipComplete(wrestler);
		}
	}
	
	public void DisappearAnimationComplete()
	{
		if(onDisappearAnimationComplete != null)
		{
			onDisappearAnimationComplete(wrestler);
		}
	}
	
	public void ReenterAnimationComplete()
	{
		if(onReenterAnimationComplete != null)
		{
			onReenterAnimationComplete(wrestler);
		}
	}

	public void AnimationComplete()
	{
		if(onAnimationCompleteOneShot != null)
		{
			Action<Wrestler> handler = onAnimationCompleteOneShot;
			onAnimationCompleteOneShot = null;
			handler(wrestler);
		}
	}
	
	public void PlayerThrow()
	{
		if(onPlayerThrowOneShot != null)
		{
			Action<Wrestler> handler = onPlayerThrowOneShot;
			onPlayerThrowOneShot = null;
			handler(wrestler);
		}
	}
	
    public void ObjectThrow()
    {
        if (onObjectThrowOneShot != null)
        {
            Action<Wrestler> handler = onObjectThrowOneShot;
            onObjectThrowOneShot = null;
            handler(wrestler);
        }
    }
}
