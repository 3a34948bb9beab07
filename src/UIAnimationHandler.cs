/*
 * Drives a screen's open and close animation through an Animator bool named "OpenScreen", plays
 * transition audio from UIAudio and relays animation events back to callers. OpenScreen and
 * CloseScreen set state flags and store a completion callback, which OnOpenAnimationDone and
 * OnCloseAnimationDone invoke after clearing those flags. String triggers go to whatever callback
 * SetAnimationTrigger registered, and SpawnParticleGroup plays one of five particle arrays by
 * index.
 */
using UnityEngine;

public class UIAnimationHandler : MonoBehaviour {

	public delegate void Callback();
	public delegate void TriggerCallback(string id);

	public Animator animator;
	public ParticleSystem[] particleGroup0;
	public ParticleSystem[] particleGroup1;
	public ParticleSystem[] particleGroup2;
	public ParticleSystem[] particleGroup3;
	public ParticleSystem[] particleGroup4;

	TriggerCallback animationTriggerCallback;
	bool _isClosing;
	bool _isOpening;
	/// <summary>
	/// Only CloseScreen sets this and only OnCloseAnimationDone clears it, so opening alone never
	/// marks the handler as animating.
	/// </summary>
	bool _isAnimating;

	Callback openAnimationDone;
	Callback closeAnimationDone;

	public bool isClosing
	{
		get{ return _isClosing; }
	}

	public bool isOpening
	{
		get{ return _isOpening; }
	}

	public bool isAnimating
	{
		get{ return _isAnimating; }
	}

	public void OnOpenAnimationDone()
	{
		_isOpening = false;
		if(openAnimationDone != null)
		{
			openAnimationDone();
		}
	}

	public void OnCloseAnimationDone()
	{
		_isClosing = false;
		_isAnimating = false;
		if(closeAnimationDone != null)
		{
			closeAnimationDone();
		}
	}
    
	public void SetAnimationTrigger(TriggerCallback animationTrigger)
	{
		animationTriggerCallback = animationTrigger;
	}

	public void OnAnimationTrigger(string id)
	{
		if(animationTriggerCallback != null)
		{
			animationTriggerCallback(id);
		}
	}

	public void OpenScreen(string transitionId = null, Callback screenOpened = null)
	{
		if(UIAudio.instance && transitionId != null)
		{
			AudioSequence audio = UIAudio.instance.GetAudioForScreenTransition(transitionId);
			if(audio) audio.Play();
		}

		_isOpening = true;
		// Only one callback is kept, so a second OpenScreen before completion replaces the first.
		openAnimationDone = screenOpened;
		animator.SetBool("OpenScreen", true);
	}

	public void CloseScreen(string transitionAwayId, Callback screenClosed = null)
	{
		_isClosing = true;
		if(UIAudio.instance && transitionAwayId != null)
		{
			// The away lookup returns null when no entry matches this id, so closing stays silent
			// unless a specific sound is configured.
			AudioSequence audio = UIAudio.instance.GetAudioForScreenTransitionAway(transitionAwayId);
			if(audio) audio.Play();
		}

		_isAnimating = true;
		closeAnimationDone = screenClosed;
		animator.SetBool("OpenScreen", false);
	}

	public void SpawnParticleGroup(int i)
	{
		if(i == 0)
		{
			SpawnGroup(particleGroup0);
		}
		else if(i == 1)
		{
			SpawnGroup(particleGroup1);
		}
		else if(i == 2)
		{
			SpawnGroup(particleGroup2);
		}
		else if(i == 3)
		{
			SpawnGroup(particleGroup3);
		}
		else if(i == 4)
		{
			SpawnGroup(particleGroup4);
		}
		else
		{
			// Any index outside 0 to 4 only logs an error and plays nothing.
			Debug.LogError("Particlegroup with index " + i +  "does not exist");			
		}
	}

	void SpawnGroup(ParticleSystem[] group)
	{
		for(int i = 0; i < group.Length; ++i)
		{
			group[i].Play();
		}
	}
}
