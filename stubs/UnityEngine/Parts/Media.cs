// Part of the stand-in of the Unity engine: animators, animations, particles and audio; nothing is drawn or heard. An animator's clips only keep time and send their events, an audio source counts as playing for its clip's length, and a particle system or a legacy animation does nothing when played or stopped (no particle is emitted).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string name;
		public float length { get; internal set; }
		public bool IsName(string name) { return this.name != null && (this.name == name || name.EndsWith("." + this.name)); }
	}

	/// <summary>A function an animation clip calls on its object (by SendMessage) when its time is reached.</summary>
	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}

	/// <summary>A clip has only its length and its events here (nothing is drawn).</summary>
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	/// <summary>An animator's states, one a clip, named as their clip; the first is the default state.</summary>
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	/// <summary>
	/// Holds the state last played and the parameters set. With a controller, the default state starts when the
	/// animator is enabled and Play starts the state of that name; the state's clip runs on scaled time after
	/// Update and sends its events to the animator's object as it passes them (then holds its last frame).
	/// Triggers and parameters change no state.
	/// </summary>
	public class Animator : Behaviour
	{
		[System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		[System.NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
		static readonly List<Animator> playing = new List<Animator>();
		AnimatorStateInfo state;
		AnimationClip clip;
		float clipTime;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public void Play(string stateName)
		{
			state = new AnimatorStateInfo { name = stateName };
			Begin(runtimeAnimatorController == null ? null : System.Array.Find(runtimeAnimatorController.animationClips, c => c.name == stateName));
		}

		void Begin(AnimationClip clip)
		{
			this.clip = clip;
			clipTime = -1f;
			if (clip != null) {
				state.length = clip.length;
				if (isActiveAndEnabled && !playing.Contains(this)) playing.Add(this);
			}
		}

		internal override void OnEngineEnable()
		{
			base.OnEngineEnable();
			if (runtimeAnimatorController != null && runtimeAnimatorController.animationClips.Length > 0) {
				AnimationClip first = runtimeAnimatorController.animationClips[0];
				state = new AnimatorStateInfo { name = first.name };
				Begin(first);
			}
		}

		internal override void OnEngineDisable() { base.OnEngineDisable(); playing.Remove(this); }

		/// <summary>Advances every playing clip by the frame's time (the engine calls this after Update).</summary>
		internal static void UpdateAll(float dt)
		{
			foreach (Animator a in playing.ToArray()) {
				if (!playing.Contains(a)) continue;
				AnimationClip c = a.clip;
				float from = a.clipTime, to = a.clipTime < 0 ? 0 : Mathf.Min(a.clipTime + dt, c.length);
				a.clipTime = to;
				if (to >= c.length) playing.Remove(a);
				foreach (AnimationEvent e in c.events)
					if (e.time > from && e.time <= to && a.clip == c && !a.destroyed) a.gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
			}
		}

		public void Play(int stateNameHash) { state = new AnimatorStateInfo { name = "#" + stateNameHash }; }
		public void SetTrigger(string name) { triggers.Add(name); }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && (bool)v; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
	}

	public class Animation : Behaviour
	{
		public bool Play() { return true; }
		public void Rewind() { }
		public void Sample() { }
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public float lifetime { get; set; }
		}

		public float emissionRate { get; set; } = 10f;
		public float duration { get; } = 5f;
		public int maxParticles { get; set; } = 1000;
		public float playbackSpeed { get; set; } = 1f;
		public void Play() { }
		public void Stop() { }
		// no particle is ever emitted
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	/// <summary>
	/// Plays silently: a clip counts as playing from Play() until its length (over the pitch) has passed, or
	/// until Stop() when it loops.
	/// </summary>
	public class AudioSource : Behaviour
	{
		float endTime = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get { return clip != null && (loop ? endTime > float.NegativeInfinity : Time.unscaledTime < endTime); } }

		public void Play()
		{
			endTime = clip == null ? float.NegativeInfinity : Time.unscaledTime + clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
		}

		public void Stop() { endTime = float.NegativeInfinity; }
	}
}
