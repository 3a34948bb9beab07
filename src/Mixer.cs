/*
 * Central audio mixer kept as one persistent instance. It pools AudioSource components on its own
 * GameObject, lends them out under channel tags, and takes them back when a clip ends, a channel
 * is silenced or ambience stops. Channels form a tree through parent tags, and a channel's final
 * level is the product of the levels up that chain, further scaled while an auto-duck channel
 * plays. Audio groups built from audioGroupSpecs gate playback by cooldown, by a signal that must
 * arrive before a repeat, and by mode. Ducking fades in-use sources frame by frame, and a ticket
 * on the channel lets a newer or cancelled fade stop an older one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// put on an always-present object, like the Main scene's HappyTimeManager object.
[ExecuteInEditMode]
public class Mixer : MonoBehaviour {
	/// <summary>
	/// Set by the first Awake; any later Mixer destroys its own GameObject.
	/// </summary>
	public static Mixer instance;
	
	public AudioClip defaultUIMusic;
	public string uiMusicTag;
	public string minigameMusicTag;

	public string ambienceTag;

	/// <summary>
	/// Compared against ModeAlternative.modeName and against each group's disableInModes.
	/// </summary>
	[NonSerialized]
	public string modeName;
	[NonSerialized]
	public IEventScheduler eventScheduler;

	/// <summary>
	/// nonRepeatTime sets a cooldown after any play. nonRepeatSignal blocks repeats until Signal is
	/// called with that name. separateGroupForEachClip gives every clip its own group instead of
	/// one group shared by the whole spec.
	/// </summary>
	[Serializable]
	public class AudioGroupSpec {
		public string comment;
		public AudioClip[] clips;
		public string nonRepeatSignal;
		public float nonRepeatTime = 0.0f;
		public bool separateGroupForEachClip = false;
		public string[] disableInModes;
	}

	/// <summary>
	/// Runtime gating state. In a shared group one instance is listed under every clip of the spec,
	/// so playing any one of them blocks all of them.
	/// </summary>
	private class AudioGroup {
		public AudioGroupSpec spec;
		public AudioClip clip; // only used on groups that are specific to a particular clip
		public float nextPlayableTime = 0.0f;
		public bool playedSinceSignal = false;

		public AudioGroup(AudioGroupSpec spec, AudioClip clip) {
			this.spec = spec;
			this.clip = clip;
		}
	}

	public AudioGroupSpec[] audioGroupSpecs;

	[Serializable]
	public class Channel {
		public string tag;
		public string parent;
		public bool serial = false; // if true, only one clip may play in this channel at a time
		public bool autoDuck = false; // if true, play will cause all other channels to automatically duck as long as the clip plays.
		public float level = 1.0f;
		public float autoDuckMultiplier = 1.0f; // only applies when channel has autoDuck == true
		public float autoDuckFadeTime = 0.3f;
		[NonSerialized]
		public bool busy = false;
		[NonSerialized]
		public int duckTicket = NOT_DUCKING;
		[NonSerialized]
		public float lastSilenceTime = -1.0f;
	}

	/// <summary>
	/// Idle pooled sources, kept disabled; BorrowAudioSource always takes index 0.
	/// </summary>
	private List<AudioSource> _availableSources;
	/// <summary>
	/// Lent sources keyed by the exact tag string, case-sensitive, unlike the channel lookup.
	/// </summary>
	private Dictionary<string, List<AudioSource>> _inUseSources;
	private AudioSource _ambience;
	/// <summary>
	/// Low-water mark of the idle pool size, lowered on each borrow.
	/// </summary>
	private int minAvailable;
	/// <summary>
	/// Tag of the auto-duck channel currently playing, or null; only one can be active at a time.
	/// </summary>
	private string _autoDuckChannel;
	/// <summary>
	/// Actions to run once on the next SilenceChannel of a tag; repeated registrations are combined
	/// into one delegate.
	/// </summary>
	private Dictionary<string, Action> onSilenceChannelOneShot;
	private Dictionary<AudioClip, List<AudioGroup>> _audioGroupForClip;
	private Dictionary<string, List<AudioGroup>> _audioGroupsForSignal;

	private const int NOT_DUCKING = -1;
	private const int CANCEL_DUCKING = -2;
	private int _duckTicketSeq = 1; // every new ducking job gets a new ticket. if later ducking jobs stomp over clip's ticket, it's an indication to the earlier job to abort.

	public Channel[] channels;
	private Dictionary<string, Channel> channelDict;

	public int preInitCount = 50;

	[Button("DumpStatus", null, null)]
	public bool debugDumpStatus;		// dump mixer status to console

	/// <summary>
	/// Enforces a single instance that survives scene loads. It takes over any AudioSource
	/// components already on the object, and in play mode it grows the pool and disables every
	/// source.
	/// </summary>
	public void Awake() {
		if (instance) {
			Destroy(this.gameObject);
			return;
		}
		DontDestroyOnLoad(this.gameObject);
		instance = this;
		this.eventScheduler = EventUtils.eventScheduler;

		this._availableSources = new List<AudioSource>(base.GetComponents<AudioSource>());
		this._inUseSources = new Dictionary<string, List<AudioSource>> ();
		this.onSilenceChannelOneShot = new Dictionary<string, Action>();

		if (Application.isPlaying) {
			// pre-allocate audio sources to spread the pain.
			for (int total = 0; this._availableSources.Count < this.preInitCount; total++) {
				this.AddNewSource();
			}

			// if any sources were pre-allocated when things are running, disable them to prevent the device from turning
			// on audio hardware and causing a span of silence.
			for (int k = 0; k < this._availableSources.Count; k++) {
				this._availableSources[k].enabled = false;
			}
		}
		this.minAvailable = this._availableSources.Count;

		SetupAudioGroups();

		if (MetaGame.player != null && MetaGame.player.gameSettings != null) {
			MetaGame.player.gameSettings.Apply();
		}
	}

	/// <summary>
	/// Maps each clip to every group it belongs to, since a clip can appear in several specs, and
	/// maps each signal name to its groups. Example: a spec with clips A and B and no separate flag
	/// makes one group listed under both A and B; with the flag set, A and B each get their own
	/// group.
	/// </summary>
	private void SetupAudioGroups() {
		this._audioGroupForClip = new Dictionary<AudioClip, List<AudioGroup>> ();
		this._audioGroupsForSignal = new Dictionary<string, List<AudioGroup>> ();
		for (int specIndex = 0; specIndex < this.audioGroupSpecs.Length; specIndex++) {
			var spec = this.audioGroupSpecs [specIndex];
			AudioGroup group = null;
			for (int clipIndex = 0; clipIndex < spec.clips.Length; clipIndex++) {
				var clip = spec.clips [clipIndex];
				if (spec.separateGroupForEachClip || group == null) {
					group = new AudioGroup (spec, spec.separateGroupForEachClip ? clip : null);
				}
				if (!_audioGroupForClip.ContainsKey (clip)) {
					_audioGroupForClip [clip] = new List<AudioGroup> ();
				}
				_audioGroupForClip [clip].Add (group);

				if (!string.IsNullOrEmpty (spec.nonRepeatSignal)) {
					if (!_audioGroupsForSignal.ContainsKey (spec.nonRepeatSignal)) {
						_audioGroupsForSignal [spec.nonRepeatSignal] = new List<AudioGroup> ();
					}
					_audioGroupsForSignal [spec.nonRepeatSignal].Add (group);
				}
			}
		}
	}

	/// <summary>
	/// Built lazily on first access, with case-insensitive keys; a duplicate tag overwrites the
	/// earlier channel. If no channel uses the empty tag, a master at level 1 with no parent is
	/// added under it, and unknown tags fall back to that master.
	/// </summary>
	private Dictionary<string, Channel> ChannelDict {
		get {
			if (this.channelDict == null) {
				this.channelDict = new Dictionary<string, Channel>(StringComparer.InvariantCultureIgnoreCase);

				for (int k = 0; k < this.channels.Length; k++) {
					Channel channel = this.channels [k];
					this.channelDict [channel.tag] = channel;
				}
				if (!this.ChannelDict.ContainsKey (string.Empty)) {// no tags given
					Channel master = new Channel();
					master.level = 1f;
					master.parent = null;
					master.serial = false;
					master.tag = null;
					this.channelDict[string.Empty] = master;
				}
			}

			return this.channelDict;
		}
	}

	/// <summary>
	/// Unknown tags log an error and resolve to the master channel. A null tag would make the
	/// dictionary lookup throw, so the level methods below turn null into the empty tag first.
	/// </summary>
	public Channel ChannelForTag(string tag) {
		if (this.ChannelDict.ContainsKey(tag)) {
			return this.ChannelDict[tag];
		}
		Debug.LogErrorf(this, "({0}): Unknown channel: '{1}'", this, tag);
		return this.ChannelDict[string.Empty];
	}

	/// <summary>
	/// Multiplies the channel's level by its parent's final level recursively, stopping at the
	/// empty tag. Auto-duck applies only in the outermost call and never to the auto-duck channel
	/// itself. Example: a child at 0.5 under a parent at 0.8 under the master gives 0.4, or 0.1
	/// while another channel with autoDuckMultiplier 0.25 is playing.
	/// </summary>
	public float FinalLevelForTag(string tag, bool applyAutoDuck = true) {
		tag = tag ?? string.Empty;
		Channel channelForTag = this.ChannelForTag(tag);
		float parentLevel = (tag == string.Empty ? 1f : FinalLevelForTag(channelForTag.parent, false));
		float level = channelForTag.level * parentLevel;
		if (applyAutoDuck && this._autoDuckChannel != null && this._autoDuckChannel != tag) {
			level *= ChannelForTag(this._autoDuckChannel).autoDuckMultiplier;
		}
		return level;
	}

	/// <summary>
	/// Every level change also refreshes the ambience source's volume, whichever channel changed. A
	/// manual change (forDucking false) during a running fade sets CANCEL_DUCKING, which stops that
	/// fade at its next step. MusicManager is refreshed only when its tag matches exactly.
	/// </summary>
	public void SetLevelForTag(string tag, float value, bool updateMusic = true, bool forDucking = false) {
		tag = tag ?? string.Empty;
		Channel channelForTag = this.ChannelForTag(tag);
		channelForTag.level = value;
		if (this._ambience && this.ambienceTag != null) {
			this._ambience.volume = FinalLevelForTag(this.ambienceTag);
		}
		if (channelForTag.duckTicket >= 0 && ! forDucking) {
			// if some music is ducking the level of this channel right now and something else decides to change the setting, just cancel the ducking.
			channelForTag.duckTicket = CANCEL_DUCKING;
		}
		if (updateMusic && MusicManager.instance && MusicManager.instance.audioTag == tag) {
			MusicManager.instance.maxVolume = FinalLevelForTag(tag);
		}
	}
	
	public float GetLevelForTag(string tag) {
		tag = tag ?? string.Empty;
		Channel channelForTag = this.ChannelForTag(tag);
		return channelForTag.level;
	}
	
	/// <summary>
	/// Checks run in order: null clip, busy serial channel, silenced since triggerTime, then group
	/// gating; any failure returns false. On success the clip's groups start their cooldown and
	/// mark themselves played, the first auto-duck channel ducks all other channels, and a pooled
	/// source plays at intrinsic level times channel level.
	/// </summary>
	public bool Play(AudioClip toPlay, float intrinsicLevel, float levelVariation, float pitch, float pitchVariation, string tag, bool loop = false, float fadeInTime = 0, float triggerTime = -1) {
		if (toPlay == null) {
			Debug.LogErrorf(this, "({0}): null AudioClip", this);
			return false;
		}
		Channel channel = ChannelForTag(tag);
		if (channel.serial && channel.busy) {
			Debug.Logf(toPlay, "/({0}): Discarding {1} because serial channel {2} is busy", this, toPlay, tag);
			return false;
		}
		var lastSilenceTime = channel.lastSilenceTime;
		// A negative triggerTime turns this check off.
		if (lastSilenceTime >= 0 && triggerTime >= 0 && lastSilenceTime > triggerTime) {
			return false;
		}

		if (!CanPlay(toPlay)) {
			return false;
		}

		var groups = GetGroups(toPlay);
		for (int n = 0; n < (groups == null ? 0 : groups.Count); n++) {
			var group = groups[n];
			if (group != null) {
				if (group.spec.nonRepeatTime > 0) {
					group.nextPlayableTime = Time.time + group.spec.nonRepeatTime;
				}
				if (! string.IsNullOrEmpty(group.spec.nonRepeatSignal)) {
					group.playedSinceSignal = true;
				}
			}
		}

		bool autoDuck = false;

		if (channel.autoDuck && this._autoDuckChannel == null) {
			autoDuck = true;
			_autoDuckChannel = tag; // start ducking all other channels
			for (int k = 0; k < this.channels.Length; k++) {
				if (this.channels[k].tag != _autoDuckChannel) {
					DuckChannel(this.channels[k].tag, channel.autoDuckMultiplier, channel.autoDuckFadeTime, false);
				}
			}
		}

		// Example: a level of 1 with variation 0.2 is scaled by a random factor between 0.8 and
		// 1.2.
		intrinsicLevel *= (1f + UnityEngine.Random.Range(-levelVariation,levelVariation));
		float playbackLevel = FinalLevelForTag(tag);

		channel.busy = true;
		AudioSource playSource = BorrowAudioSource(toPlay, intrinsicLevel * playbackLevel, tag);
		playSource.pitch = pitch + UnityEngine.Random.Range(-pitchVariation,pitchVariation);

		// Example: a 2 s clip at pitch 0.5 plays for 4 s, so cleanup runs after 4.1 s.
		float delay = (toPlay.length / playSource.pitch) + 0.1f;

		playSource.loop = loop;
		if (fadeInTime > 0.0f) {
			playSource.volume = 0.0f;
			float time = 0.0f;
			float targetLevel = intrinsicLevel * playbackLevel;
			// Volume is set only while the source is enabled and playing, so a source returned
			// mid-fade is left alone; the lambda returns false once fadeInTime has passed.
			EventUtils.CallWhile(() => {
				time += Time.deltaTime;
				if (playSource.enabled && playSource.isPlaying) {
					playSource.volume = Mathf.Lerp(0.0f, targetLevel, time / fadeInTime);
				}
				return time < fadeInTime;
			});
		}
		// Looping clips get no cleanup here; their source stays lent until ReturnAudioSource or a
		// SilenceChannel on the tag.
		if (! loop) {
			float startedAtTime = Time.time;
			eventScheduler.CallAfter(delay, true, () => {
				channel.busy = false;
				// If the channel was silenced after this clip started, SilenceChannel already
				// returned the source, and it may have been lent out again since, so it is not
				// touched.
				if (channel.lastSilenceTime <= startedAtTime) {
					ReturnAudioSource(playSource, tag);
				}
				// These calls pass setLevel false, so only the playing sources are scaled back by
				// the reciprocal, and stored channel levels are unchanged.
				if (autoDuck) { // unduck all channels
					for (int k = 0; k < this.channels.Length; k++) {
						if (this.channels[k].tag != _autoDuckChannel) {
							DuckChannel(this.channels[k].tag, 1.0f / channel.autoDuckMultiplier, channel.autoDuckFadeTime, false);
						}
					}
					_autoDuckChannel = null;
				}
			});
		}
		playSource.Play();
		return true;
	}

	/// <summary>
	/// Loops without end. The source stays listed under tag until ReturnAudioSource or
	/// SilenceChannel for that tag gives it back.
	/// </summary>
	public AudioSource BorrowToLoop(AudioClip toPlay, float intrinsicLevel, string tag) { // can't loop on serial channel!
		Channel channel = this.ChannelForTag(tag);
		if (channel.serial) {
			Debug.LogErrorf(this, "/({0}): Can't loop on serial channel={1} (tag={2})", this, channel, tag);
			return null;
		}
		var playbackLevel = FinalLevelForTag(tag);
		AudioSource loopSource = BorrowAudioSource(toPlay, intrinsicLevel * playbackLevel, tag);
		loopSource.loop = true;
		loopSource.Play();
		return loopSource;
	}
	
	/// <summary>
	/// Skips the switch when the same clip is already playing under the same tag.
	/// </summary>
	public void PlayMusic(AudioClip clip, string tag, float onTrackFinishingAdvanceTime = 0f, Action onTrackFinishing = null) {
		// Nothing is switched when there is no MusicManager.instance.
		if (MusicManager.instance && (MusicManager.instance.music != clip || MusicManager.instance.audioTag != tag)) {
			MusicManager.instance.SwitchTracks(clip, tag, true, onTrackFinishingAdvanceTime, onTrackFinishing);
		}
	}
	
	public void PlayUIMusic() {
		// Compares only the tag, so the UI track starts only when a different tag is active.
		if (MusicManager.instance.audioTag != uiMusicTag) {
			PlayMusic(defaultUIMusic, uiMusicTag);
		}
	}
	
	public void PlayMinigameMusic(AudioClip clip, float onTrackFinishingAdvanceTime = 0f, Action onTrackFinished = null) {
		PlayMusic(clip, minigameMusicTag, onTrackFinishingAdvanceTime, onTrackFinished);
	}
	
	// this is for music and also used in other places by the Mixer itself.
	public void ReturnAudioSource(AudioSource source, string tag) {
		// The tag must already have an in-use list, as BorrowAudioSource creates. The source is
		// added back to the pool only once, even if returned twice, and is left disabled.
		source.loop = false;
		this._inUseSources[tag].Remove(source);
		if (!this._availableSources.Contains(source)) {
			this._availableSources.Add(source);
		}
		source.enabled = false;
	}

	/// <summary>
	/// Only one ambience source exists; the previous one is stopped and returned first.
	/// </summary>
	public void PlayAmbience(AudioClip clip, float volume) {
		StopAmbience();
		this._ambience = BorrowAudioSource(clip, volume * FinalLevelForTag(this.ambienceTag), this.ambienceTag);
		this._ambience.loop = true;
		this._ambience.Play();
	}

	public void StopAmbience() {
		if (this._ambience) {
			this._ambience.Stop();
			ReturnAudioSource(this._ambience, this.ambienceTag);
			this._ambience = null;
		}
	}

	/// <summary>
	/// Actions for the same tag are chained with delegate addition and all run together, once.
	/// </summary>
	public void OnNextSilenceChannel(string tag, Action action) {
		if (this.onSilenceChannelOneShot.ContainsKey(tag)) {
			var oldAction = onSilenceChannelOneShot[tag];
			this.onSilenceChannelOneShot[tag] = oldAction + action;
		}
		else {
			this.onSilenceChannelOneShot[tag] = action;
		}
	}

	// stop sounds on the channel named
	public void SilenceChannel(string channel) {
		// also, it's possible that a OnCompleted event handler will play a sound, during this loop.
		// If so, we need to avoid invalidating the iterator.  It would be good to avoid that when possible,
		// so OnCompleted handlers have the options of acting either pre- or post-SilenceChannel operations.
		if (onSilenceChannelOneShot.ContainsKey(channel)) {
			// Actions run before the sources stop, and the entry is removed only afterwards. An
			// action that registers again for this tag during the call is dropped along with the
			// rest.
			onSilenceChannelOneShot[channel]();
			onSilenceChannelOneShot.Remove(channel);
		}
		if (this._inUseSources.ContainsKey(channel)) {
			var sources = this._inUseSources[channel];
			// Iterates backwards because ReturnAudioSource removes each source from this same
			// list.
			for (int index = sources.Count - 1; index >= 0; index--) {
				var source = sources[index];
				source.Stop();
				ReturnAudioSource(source, channel);
			}
		}

		Channel theChannel = ChannelForTag(channel);
		// Lets Play reject clips triggered earlier, and keeps pending end-of-clip callbacks from
		// returning sources a second time.
		theChannel.lastSilenceTime = Time.time;
		theChannel.busy = false; // if the client wants to observe that a clip has concluded, they could instead call OnNextSilenceChannel.
	}

	public bool ChannelIsPlaying(string channel)
	{
		// True while any source is lent under that exact tag, whether or not it is audible.
		return this._inUseSources.ContainsKey(channel) && this._inUseSources [channel].Count > 0;	
	}

	/// <summary>
	/// With setLevel, the channel's stored level is scaled too, so later plays use the ducked
	/// level. Each in-use source under the tag then gets its own per-frame fade from its current
	/// volume to that volume times duckMultiplier over fadeDuration.
	/// </summary>
	public void DuckChannel(string channel, float duckMultiplier, float fadeDuration, bool setLevel) {
		if (setLevel) {
			SetLevelForTag(channel, GetLevelForTag(channel) * duckMultiplier, false, true);
		}
		Channel theChannel = ChannelForTag(channel);
		if (this._inUseSources.ContainsKey(channel)) {
			var sources = this._inUseSources[channel];
			for (int k = 0; k < sources.Count; k++) {
				var source = sources[k];
				float startLevel = 0;
				float targetLevel = 0;
				float time = 0;
				// Every source's fade takes a fresh ticket. Because the channel holds one ticket
				// at a time, fades for several sources on one channel run one after another, not
				// together.
				int myDuckTicket = this._duckTicketSeq += 1;
				EventUtils.CallUntilFalse(() => {
					// A cancel from SetLevelForTag ends whichever fade sees it first and resets
					// the channel to idle.
					if (theChannel.duckTicket == CANCEL_DUCKING) {
						theChannel.duckTicket = NOT_DUCKING;
						return false;
					}
					if (theChannel.duckTicket >= 0 && theChannel.duckTicket != myDuckTicket) {
						// some other clip started ducking this channel (dang, but it didn't cancel us outright (<0). keep waiting until our turn is over. Hopefully then SetLevelDirectly was called but we'd better check before we stomp over that setting!
						return true;
					}
					// Start and target volumes are read when the fade takes over the channel, not
					// when it was requested.
					if (theChannel.duckTicket != myDuckTicket) {
						startLevel = source.volume;
						targetLevel = startLevel * duckMultiplier; // because volume/level might have changed as a result of SetLevelDirectly
						time = 0;
						theChannel.duckTicket = myDuckTicket; // start ducking this cut
					}
					time += Time.deltaTime;
					source.volume = MathEx.Lerp(startLevel, targetLevel, time, 0f, fadeDuration);
					if (time >= fadeDuration) {
						// done with the duck. mark ducking status accordingly for this clip, so it doesn't stomp others.
						theChannel.duckTicket = NOT_DUCKING;
						return false;
					}
					else {
						return true;
					}
				});
			}
		}
	}

	/// <summary>
	/// A null array is ignored. Each channel is ducked with setLevel true, so its stored level
	/// changes as well as its playing sources.
	/// </summary>
	public void DuckChannels(string[] duckChannels, float duckMultiplier, float fadeDuration) {
		if (duckChannels != null) {
			for (int channelIndex = 0; channelIndex < duckChannels.Length; channelIndex++) {
				var channel = duckChannels[channelIndex];
				DuckChannel(channel, duckMultiplier, fadeDuration, true);
			}
		}
	}
	
	/// <summary>
	/// Grows the pool by one when it is empty, takes the first idle source, enables it and files it
	/// under tag. Loop is reset to false and pitch to 1, so callers set those after borrowing.
	/// </summary>
	public AudioSource BorrowAudioSource(AudioClip clip, float volume, string tag) {
		if (this._availableSources.Count == 0) {
			this.AddNewSource();
		}
		int k = 0;
		AudioSource audioSource = this._availableSources [k];
		audioSource.enabled = true;
		this._availableSources.RemoveAt(k);

		if (this.minAvailable > this._availableSources.Count) {
			this.minAvailable = this._availableSources.Count;
		}
		if (! this._inUseSources.ContainsKey(tag)) {
			this._inUseSources[tag] = new List<AudioSource>();
		}
		this._inUseSources[tag].Add(audioSource);
		audioSource.loop = false;
		audioSource.clip = clip;
		audioSource.volume = volume;
		audioSource.pitch = 1.0f;
		return audioSource;
	}
	
	private void AddNewSource() {
		this._availableSources.Add(base.gameObject.AddComponent<AudioSource>());
	}

	/// <summary>
	/// Returns null for a null or destroyed clip, or for a clip in no group.
	/// </summary>
	private List<AudioGroup> GetGroups(AudioClip clip) {
		List<AudioGroup> result = null;
		if (clip) {
			_audioGroupForClip.TryGetValue (clip, out result);
		}
		return result;
	}

	/// <summary>
	/// A clip in no group is always playable. Otherwise every group it belongs to must be past its
	/// cooldown, not waiting for its signal, and not disabled in the current mode; a single
	/// blocking group refuses the clip.
	/// </summary>
	public bool CanPlay(AudioClip clip) {
		var groups = GetGroups(clip);
		if (groups == null || groups.Count == 0) {
			return true;
		}
		for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++) {
			var group = groups[groupIndex];

			if (Time.time < group.nextPlayableTime) {
				return false;
			}
			if (! string.IsNullOrEmpty(group.spec.nonRepeatSignal) && group.playedSinceSignal) {
				return false;
			}
			if (group.spec.disableInModes != null && group.spec.disableInModes.Contains(this.modeName)) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Clears playedSinceSignal on every group listening for this name, so their clips can play
	/// once more; unknown names do nothing.
	/// </summary>
	public void Signal(string signalName) {
		List<AudioGroup> groupList;
		if (this._audioGroupsForSignal.TryGetValue(signalName, out groupList)) {
			for (int groupIndex = 0; groupIndex < groupList.Count; groupIndex++) {
				var group = groupList[groupIndex];
				group.playedSinceSignal = false;
			}
		}
	}

	public void DumpStatus() {
		// Reports the pool size and auto-duck state, warns about idle sources that are still
		// playing, and lists each tag's lent sources.
		Debug.Logf(this, "/({0}): --- Mixer available sources: {1}. _autoDuckChannel={2}, level={3}", this, this._availableSources.Count, _autoDuckChannel, _autoDuckChannel == null ? 1f : ChannelForTag(_autoDuckChannel).autoDuckMultiplier);

		foreach (var source in this._availableSources) {
			if (source.isPlaying) {
				Debug.LogWarningf(source, "/({0} - {1}): --- Mixer unexpected available source is playing ({2})", source, source.GetInstanceID(), source.clip);
			}
		}

		foreach (var channel in this._inUseSources) {
			if (channel.Value.Count > 0) {
				Debug.Logf(this, "/({0}): --- In use by Channel {1}:", this, channel.Key);
				foreach (var source in channel.Value) {
					Debug.Logf(source, "/({0} - {1}): is {2} ({3} @ level {4}, loop={5})", source, source.GetInstanceID(), source.isPlaying ? "playing" : "not playing", source.clip, source.volume, source.loop);
				}
			}
		}
	}
}
