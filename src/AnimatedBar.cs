/*
 * Moves an image's fill amount from one value to another, either at once or at a fixed speed per
 * second after an optional delay. While it moves, a looping sound borrowed from the mixer plays.
 * Values above 1 wrap around and each wrap raises the bar-filled callback, so one animation can
 * show several full bars. The done callback fires once at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedBar : MonoBehaviour 
{
	public Image fillArea;
	public float animationSpeed = 0.4f;
	public float delayAnimation = 0;

	public float currentValue{ get { return fillArea.fillAmount; } }

	bool isPaused;

	public delegate void Callback();
	Callback animationDoneBack;
	Callback barFilledCallback;

	AudioSource sound;
	AudioSequence audioSequence;

	public void SetValue(float from, float to, bool animate = false, Callback animationDone = null, Callback barFilled = null, AudioSequence audio = null)
	{
		if (from > to && animate)
			Debug.LogWarning ("animating backwards is not supported!");
		
		audioSequence = audio;
		animationDoneBack = animationDone;
		barFilledCallback = barFilled;
        
        fromValue = from;
		// Kept just below the target, so a target of exactly 1 leaves the fill at 0.9999 instead
		// of wrapping to 0 and counting an extra fill.
		toValue = to - 0.0001f;
		if(!animate)
		{
            SetBar (toValue);
			this.value = toValue;
			fromValue = toValue;
			OnAnimationDone();
		}
		else
		{
			delay = delayAnimation;
			if(delay <= 0 && audioSequence!= null && from != to)
				LoopSound(true);
			
			fillArea.fillAmount = from;
			this.value = from;
			SetBar(value);
		}
	}

	public float GetDeltaFraction()
	{
		// A value of 0 reports 0 and equal endpoints report 1. From 0.2 to 0.6 with value 0.4, the
		// result is 0.2/0.3999, about 0.5.
		if(value == 0)
		{
			return value;
		}
		if (toValue == fromValue)
		{
			return 1;
		}
		return (value - fromValue)/(toValue - fromValue);
	}

	public void SetValue(float to, bool animated = false, Callback animationDone = null)
	{
		SetValue (currentValue, to, animated, animationDone);
	}

	void LoopSound(bool play)
	{
		if(audioSequence == null)
			return;

		if(play)
		{
			if(sound == null)
				sound = Mixer.instance.BorrowToLoop (audioSequence.clips[0].clips[0], audioSequence.clips[0].volume, "UIEffects");
			if(!sound.isPlaying)
				sound.Play();
		}
		else
		{
			if(sound != null)			
			{
				Mixer.instance.ReturnAudioSource (sound, "UIEffects");
				sound = null;
			}
		}
	}

	void OnAnimationDone()
	{
		LoopSound (false);
		if (animationDoneBack != null)
		{
			animationDoneBack ();
			// Cleared after use, so the frames that clamp again after the end do not repeat the
			// callback.
			animationDoneBack = null;
		}
	}

	void OnBarFilled()
	{
		if (barFilledCallback != null)
			barFilledCallback ();
	}

	void OnDestroy()
	{
		// When the bar goes away mid-animation, this fires a still pending done callback and
		// returns the sound.
		OnAnimationDone ();
	}
    
	void OnDisable ()
	{
		delay = 0;
		LoopSound (false);
	}
    
	float toValue;
	float fromValue;
	float value;
	float delay;

	void Update()
	{
		if (isPaused)
			return;

		if(delay > 0)
		{
			delay -= Time.deltaTime;
			if(delay <= 0 && fromValue != toValue)
				LoopSound(true);
			return;
		}

		if(value <= toValue)
		{
			// At the default speed of 0.4, going from 0 to 1 takes about 2.5 seconds.
			value += animationSpeed * Time.deltaTime;
		}
		
		if(value > toValue)
		{
			value = toValue;
			OnAnimationDone ();
		}
		SetBar(value);
	}

	public void SetPause (bool pause)
	{
		isPaused = pause;

		LoopSound (!pause);
	}

	public virtual void SetBar(float v)
	{
		float originalValue = fillArea.fillAmount;
		
		// For v = 1.2 the fill shows 0.2; a drop from a higher fill counts as a completed bar.
		fillArea.fillAmount = v % 1;
		
		if(originalValue > fillArea.fillAmount)
			OnBarFilled();
	}

	public virtual void SetBarNoWrap(float v)
	{
		float originalValue = fillArea.fillAmount;
		
		fillArea.fillAmount = v;
		
		if(originalValue > fillArea.fillAmount)
			OnBarFilled();
	}
}
