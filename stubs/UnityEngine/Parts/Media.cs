// Part of the stand-in of the Unity engine: animators, animations, particles and audio; they record what was asked, nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string name;
		public float length { get; internal set; }
		public bool IsName(string name) { return this.name != null && (this.name == name || name.EndsWith("." + this.name)); }
	}

	/// <summary>
	/// Holds the state last played and the parameters set; there are no clips, so no state advances or
	/// fires an event by itself.
	/// </summary>
	public class Animator : Behaviour
	{
		[System.NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		[System.NonSerialized] readonly HashSet<string> triggers = new HashSet<string>();
		AnimatorStateInfo state;

		public void Play(string stateName) { state = new AnimatorStateInfo { name = stateName }; }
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
