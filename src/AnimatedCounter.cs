/*
 * Counts a text label from one integer to another over animationTime seconds, after an optional
 * delay, and writes each value between prefix and suffix. With loopSequence set, a looping sound
 * plays for the whole run; otherwise the audio sequence plays once on each change of value. Skip
 * jumps to the end and fires the same callbacks as a normal finish.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedCounter : MonoBehaviour 
{
	public float animationTime = 1.0f;
	public float delayAnimation = 0.0f;
	public string prefix;
	public string suffix;
    /// <summary>
    /// Chooses between one looping sound for the whole run and one sound per displayed change.
    /// </summary>
    public bool loopSequence = true;
    
	int current;
	int countFrom;
	int countTo;

	public Text counter;
	float currentTime;

	public delegate void Callback();
	Callback animationDone;
	Callback valueChanged;

	AudioSource sound;
	AudioSequence audioSequence;

	void Start()
	{
		if(counter == null)
			counter = GetComponent<Text>();
	}

	public void StartCounter(int from, int to, Callback onAnimationDone = null, Callback onValueChanged = null, AudioSequence audio = null)
	{
		audioSequence = audio;
		currentTime = 0.0f;

		delay = delayAnimation;
		if(delay <= 0 && audioSequence != null && from != to && loopSequence)
			LoopSound(true);

		countFrom = from;
		countTo = to;
		current = from;

		animationDone = onAnimationDone;
		valueChanged = onValueChanged;

		SetCounter (current);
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

	float delay;

	void Update()
	{
		if(delay > 0)
		{
            
			delay -= Time.deltaTime;
			if(delay <= 0 && countFrom != countTo && loopSequence)
				LoopSound(true);
			return;
		}

		int before = current;
		if(currentTime < animationTime)
		{
			currentTime += Time.deltaTime;
			
			float value = currentTime / animationTime;
			
			// Linear and truncated: counting from 0 to 200 over 1 second gives 50 at 0.25 s and
			// 199 at 0.999 s.
			current = (int) (value * (countTo - countFrom)) + countFrom;

			if(current != before && audioSequence && !loopSequence)
				audioSequence.Play ();
            
			// The last frame usually overshoots the time, so the value is snapped to countTo here
			// rather than computed.
			if(currentTime >= animationTime)
			{
				current = countTo;
				Animationdone();
			}
		}
		// Runs every frame even after the end, but the value stops changing, so OnValueChanged
		// fires only on real changes.
		SetCounter (current);
		if(before != current)
		{
			OnValueChanged();
		}
	}

	void OnDisable ()
	{
		delay = 0;
		if(loopSequence)
			LoopSound (false);
	}

	void OnValueChanged()
	{
		if (valueChanged != null)
			valueChanged ();
	}

	void Animationdone()
	{
        
		if(loopSequence)
			LoopSound (false);
        
		if (animationDone != null)
			animationDone ();
	}

	void SetCounter(int value)
	{
		// Repeats the Start lookup because StartCounter can run before Start.
		if(counter == null)
			counter = GetComponent<Text>();

		counter.text = string.Format ("{0}{1}{2}", prefix, value, suffix);
	}

	public void Skip()
	{
		// Skipping clears the delay and ends the time, then shows the final value and fires the
		// callbacks at once.
		delay = -1;
		if(currentTime < animationTime)
		{
			int before = current;
			currentTime = animationTime;
			current = countTo;
			Animationdone();
			SetCounter (current);
			if(before != current)
				OnValueChanged();
		}
	}
}
