/*
 * Plays a configured set of sound cues through a Mixer. Play first checks whether the mixer's
 * current mode maps to an alternative sequence and, if so, hands off to it. Otherwise it starts
 * the sequence's music and ambience, then picks one AudioClip per Clip entry, either uniformly or
 * by weighted choice. Each pick goes through an optional replacer and, if the mixer still allows
 * it, is passed to PlayClip. PlayClip schedules the entry after its time offset. At that moment it
 * ducks or silences channels, sends music-tagged clips to MusicManager and everything else to
 * Mixer.Play, and for DuckUnduck entries restores the ducked channels later.
 */
using UnityEngine;
using System;


public class AudioSequence : MonoBehaviour {
	/// <summary>
	/// One cue of the sequence: its clip variants, timing, level and pitch variation, and the
	/// channel ducking or silencing it triggers when it fires.
	/// </summary>
	[Serializable]
	public class Clip {
		/// <summary>
		/// Duck lowers the listed channels by duckMultiplier, Unduck applies its reciprocal to
		/// raise them, and DuckUnduck lowers them and later restores them.
		/// </summary>
		public enum DuckType {
			Duck,
			Unduck,
			DuckUnduck
		}

		/// <summary>
		/// Delay in seconds after Play before this entry fires, passed to the mixer's event
		/// scheduler.
		/// </summary>
		public float time;
		public AudioClip[] clips;
		/// <summary>
		/// Weights for choosing among clips; when null or empty, Play picks uniformly instead.
		/// </summary>
		public float[] clipFrequencies;
		public float volume = 1.0f;
		public float fadeInTime;
		/// <summary>
		/// Mixer channel tag; a tag containing "music" or "Music" sends the clip to MusicManager
		/// instead of Mixer.Play.
		/// </summary>
		public string tag;
		[Header("Variation")]
		[Range(0,0.5f)]
		public float volumeVariation;
		public float pitch = 1.0f;
		[Range(0,0.5f)]
		public float pitchVariation;
		[Header("Ducking")]
		public string[] duckChannels = null;
		/// <summary>
		/// Clamped to at least 0.001 in PlayClip, so zero or negative values duck almost to silence
		/// and the later reciprocal stays finite.
		/// </summary>
		public float duckMultiplier;
		public float duckFadeTime = 0.3f;
		public DuckType duckType = DuckType.DuckUnduck;
		[Header("Advanced")]
		public bool loop;
		public string[] silenceChannels = null;
		/// <summary>
		/// For music-tagged entries only: when set, the track switches only if MusicManager is
		/// still playing this clip.
		/// </summary>
		public AudioClip onlyReplaceMusic = null;
	}
	public Clip[] clips;
	public AudioClip music;
	public string musicTag;
	public AudioClip ambience;
	public float ambienceVolume;
	[Serializable]
	public class ModeAlternative {
		public string modeName;
		public AudioSequence alternative;
	}
	/// <summary>
	/// Checked in order; the first entry whose modeName equals the mixer's modeName plays instead
	/// of this sequence.
	/// </summary>
	public ModeAlternative[] alternatives;

	[AudioSequencePlayer]
	public bool debugPlay = false;
	[Button("Dump", null, null)]
	public bool debugDump;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Falls back to Mixer.instance when no mixer is given, and does nothing if neither exists.
	/// Music and ambience start only in play mode; outside it they only log a warning.
	/// </summary>
	public void Play(Func<AudioClip, AudioClip> replacer = null, Mixer mixer = null) {
		if (mixer == null)
			mixer = Mixer.instance;
		if (mixer != null) {

			if (alternatives != null && alternatives.Length > 0) {
				for (int m = 0; m < alternatives.Length; m++) {
					var ma = alternatives[m];
					if (mixer.modeName == ma.modeName) {
						// delegate to the alternative
						ma.alternative.Play(replacer, mixer);
						return; // successfully delegated, we're done
					}
				}
			}

			if (music != null) {
				if (Application.isPlaying)
					mixer.PlayMusic(music, musicTag);
				else
					Debug.LogWarning("Ignoring music while application is not playing");
			}
			if (ambience != null) {
				if (Application.isPlaying)
					mixer.PlayAmbience(ambience, ambienceVolume);
				else
					Debug.LogWarning("Ignoring ambience while application is not playing");
			}
			for (int n = 0; n < clips.Length; n++) {
				var clip = clips[n];
				AudioClip playClip = null;
				int k = -1;
				// k stays -1 when there are no clips, which leaves playClip null.
				if (clip.clipFrequencies == null || clip.clipFrequencies.Length == 0) {
					if (clip.clips != null && clip.clips.Length != 0) {
						k = UnityEngine.Random.Range(0, clip.clips.Length);
					}
				} else {
					// The weighted pick is used as an index into clips, so the weights are
					// expected to line up with the clips array.
					k = clip.clipFrequencies.WeightedChoice();
				}
				if (k >= 0) {
					playClip = clip.clips[k];

					// we want to choose something to play, but one of our variants might not be
					// playable at the moment, so we just rotate through them until we find something that is playable.
					// If we find nothing playable, we fall through and play the original chosen clip, because caller
					// wants something to play.
					for (int other = 1; other < clip.clips.Length && !mixer.CanPlay(playClip); other++) {
						// Example: with 3 clips and k = 2, the loop tries index 0 and then index
						// 1, wrapping with the modulo.
						playClip = clip.clips[(k + other) % clip.clips.Length];
					}
				}
				// The replacer can receive null, and its result is checked again with CanPlay
				// below.
				if (replacer != null) {
					playClip = replacer(playClip);
				}
				// CanPlay treats a null clip as playable, so an entry with no clip still reaches
				// PlayClip and can still duck or silence channels.
				if (mixer.CanPlay(playClip)) {
					PlayClip(mixer, clip, playClip);
				}
			}
		}
	}


	/// <summary>
	/// startTime is taken now, before the delay, and passed to Mixer.Play as the trigger time. A
	/// SilenceChannel on the tag during the wait therefore makes the mixer drop the clip.
	/// </summary>
	private void PlayClip(Mixer mixer, Clip clip, AudioClip playClip) {
		float startTime = Time.time;
		mixer.eventScheduler.CallAfter(clip.time, true, () => {
			// Example: a multiplier of 0 becomes 0.001, so unducking later multiplies by 1000.
			float duckMultiplier = Mathf.Max(clip.duckMultiplier, 0.001f);
			if (clip.duckChannels != null && clip.duckChannels.Length > 0) {
				if (clip.duckType == Clip.DuckType.Unduck) {
					// Unduck entries apply the reciprocal, so a multiplier of 0.5 raises the
					// channels twofold.
					duckMultiplier = 1.0f / duckMultiplier;
				}
				mixer.DuckChannels(clip.duckChannels, duckMultiplier, clip.duckFadeTime);
			}
			if (clip.silenceChannels != null && clip.silenceChannels.Length > 0) {
				for (int k = 0; k < clip.silenceChannels.Length; k++) {
					mixer.SilenceChannel(clip.silenceChannels[k]);
				}
			}
			if (playClip != null) {
				if (clip.tag.Contains("music") || clip.tag.Contains("Music")) {
					// A prelude-dependent track is skipped if some other music has replaced the
					// prelude in the meantime.
					if (clip.onlyReplaceMusic == null || MusicManager.instance.music == clip.onlyReplaceMusic) {
						MusicManager.instance.SwitchTracks(playClip, clip.tag, clip.loop);
					}
					else {
						Debug.Logf(this, "({0}): Track clip={1} doesn't play because its prelude {2} was interrupted by {3}", this, playClip, clip.onlyReplaceMusic, MusicManager.instance.music);
					}
				}
				else {
					mixer.Play(playClip, clip.volume, clip.volumeVariation, clip.pitch, clip.pitchVariation, clip.tag, clip.loop, clip.fadeInTime, startTime);
				}
			}
			// Unducking waits for whichever comes first: the next SilenceChannel on this entry's
			// tag, or the clip's length elapsing. The shared unducked flag keeps the second
			// trigger from inverting the levels again.
			if (clip.duckChannels != null && clip.duckChannels.Length > 0 && clip.duckType == Clip.DuckType.DuckUnduck) {
				bool unducked = false;
				mixer.OnNextSilenceChannel(clip.tag, () => {
					if (!unducked) {
						// Both closures capture the same duckMultiplier; the flag ensures it is
						// inverted only once.
						duckMultiplier = 1.0f / duckMultiplier;
						mixer.DuckChannels(clip.duckChannels, duckMultiplier, clip.duckFadeTime);
						unducked = true;
					}
				});
				// The timer uses the clip's raw length, without the pitch adjustment that
				// Mixer.Play applies.
				mixer.eventScheduler.CallAfter(playClip.length, true, () => {
					if (!unducked) {
						duckMultiplier = 1.0f / duckMultiplier;
						mixer.DuckChannels(clip.duckChannels, duckMultiplier, clip.duckFadeTime);
						unducked = true;
					}
				});
			}
		});
	}

	/// <summary>
	/// Logs the sequence name, each entry's time and clip list, and the music clip.
	/// </summary>
	public void Dump() {
		Debug.Logf(this, "/({0}): Sequence name={1}", this, this.name);
		for (int n = 0; n < clips.Length; n++) {
			var clip = clips[n];
			Debug.Logf(this, "/({0}): clip.time={1}, clip.clips={2}", this, clip.time, clip.clips.JoinStrings(","));
		}
		if (music != null) {
			Debug.Logf(this, "/({0}): music={1}", this, music.name);
		}
	}
}
