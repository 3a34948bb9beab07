/*
 * Plays one music track at a time on a source borrowed from Mixer.instance, kept as a single
 * persistent instance. SwitchTracks fades the current source out over one second and returns it to
 * the mixer, then borrows a new source, starts the clip and fades it in. A request counter lets
 * only the latest of overlapping switches go through. maxVolume mirrors the channel's final level
 * and is pushed straight to the active source when Mixer.SetLevelForTag changes that tag.
 */
using System;
using UnityEngine;
 
[RequireComponent(typeof(AudioSource))]
internal class MusicManager : MonoBehaviour {
	const float FADE_OUT_TIME = 1.0f; // second
	const float FADE_IN_TIME = 0.1f; // second

	public static MusicManager instance = null;
	public AudioClip music { get; private set; }

	private AudioSource _audioSource;
	/// <summary>
	/// Incremented by each SwitchTracks; delayed work compares against it to tell whether a newer
	/// switch has superseded it.
	/// </summary>
	private int switchTracksRequestCounter = 0;

	private float _maxVolume = 1f;
	/// <summary>
	/// Setting this writes the active source's volume directly, so it assumes a source has been
	/// borrowed.
	/// </summary>
	public float maxVolume {
		get { return this._maxVolume; }
		set {
			this._maxVolume = value;
			this._audioSource.volume = this._maxVolume;
		}
	}

	public string audioTag { get; private set; }
	
	void Awake() {
		// A second instance copies its music into the first one and destroys its own GameObject.
		if (instance == null) {
			instance = this;
		}
		else {
			if (this.music != null) {
				instance.music = this.music;
			}
			Destroy(this.gameObject);
		}
		DontDestroyOnLoad(this.gameObject);

		if (MetaGame.player != null && MetaGame.player.gameSettings != null) {
			MetaGame.player.gameSettings.Apply();
		}
	}
	
	public void FadeOut() {
		// Captures the current source and tag, so a new source borrowed by SwitchTracks during the
		// fade is untouched. Volume falls linearly from maxVolume to 0 over FADE_OUT_TIME, then
		// the source is returned to the mixer.
		var theSource = this._audioSource;
		string tag = this.audioTag; // capture current state in case we re-allocate our own _audioSource.
		float time = FADE_OUT_TIME;
		float startVolume = this.maxVolume;
		EventUtils.CallUntilFalse(() => {
			time -= Time.deltaTime;
			if (time < 0f) {
				time = 0f;
			}
			theSource.volume = (time / FADE_OUT_TIME) * startVolume;
			if (time <= 0f) {
				Mixer.instance.ReturnAudioSource(theSource, tag);
				return false;
			}
			return true;
		});
	}
	
	void FadeIn() {
		// Ramps the current source linearly from 0 up to maxVolume over FADE_IN_TIME.
		var theSource = this._audioSource;
		float time = FADE_IN_TIME;
		float startVolume = this.maxVolume;
		EventUtils.CallUntilFalse(() => {
			time -= Time.deltaTime;
			if (time < 0f) {
				time = 0f;
			}
			theSource.volume = (1f - (time / FADE_IN_TIME)) * startVolume;
			return time > 0f;
		});
	}

	public void SwitchTracks(AudioClip clip, String tag, bool loop, float onTrackFinishingAdvanceTime = 0f, Action onTrackFinishing = null) {
		var maxVol = Mixer.instance.FinalLevelForTag(tag);
		if (this.music == clip && Mathf.Abs(maxVolume - maxVol) < 0.01f && this.audioTag == tag) { // levels rounded to nearest percent to save Mixer from needing to re-init.  This can happen when toggling fullscreen or ad modes, which call DontDestroyOnLoad.
			return;
		}
		// Example: two calls within the one-second fade take counters 1 and 2; when the first
		// call's callback runs, the counter is already 2, so only the second call borrows a
		// source.
		int myCounter = this.switchTracksRequestCounter += 1;

		float fadeOutTime = 0;
		if (this._audioSource != null) {
			FadeOut();
			fadeOutTime = FADE_OUT_TIME;
		}
		EventUtils.CallAfter(fadeOutTime, true, () => {
			if (myCounter == this.switchTracksRequestCounter) {
				// BorrowAudioSource resets loop and pitch, so clip, loop and volume are set after
				// borrowing.
				this._audioSource = Mixer.instance.BorrowAudioSource(null, 0f, tag);
				this._audioSource.loop = loop;
				this._audioSource.clip = clip;
				this._audioSource.volume = 0f;
				this._audioSource.Play();

				this.music = clip;
				this.maxVolume = Mixer.instance.FinalLevelForTag(tag);
				this.audioTag = tag;

				FadeIn();

				
				if (onTrackFinishing != null && clip != null) {
					// Fires onTrackFinishingAdvanceTime seconds before the clip's nominal end, and
					// only if no later switch has happened.
					EventUtils.CallAfter(clip.length - onTrackFinishingAdvanceTime, false, () => {
						if (myCounter == this.switchTracksRequestCounter) {
							onTrackFinishing();
						}
					});
				}
			} else { // Another SwitchTracks request came in while we were waiting to switch. Let it win.
			}
		});
	}
}
