// Part of the stand-in of the Unity engine: the host's side (not Unity's API): scenes, resources, prefabs, the frame loop.
using System;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>The builder Application.LoadLevel*(name) runs.</summary>
		public static void RegisterScene(string name, Action build) { Engine.scenes[name] = build; }

		/// <summary>What Resources.Load(path) returns.</summary>
		public static void RegisterResource(string path, Object asset) { Resources.registered[path] = asset; }

		/// <summary>Resources.Load&lt;TextAsset&gt;(name) reads &lt;folder&gt;/&lt;name&gt;.{csv,txt,json,bytes} when present.</summary>
		public static string resourcesFolder;

		/// <summary>An asset GameObject: in no scene, no life cycle, not found by Find; Instantiate copies it into the scene.</summary>
		public static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

		/// <summary>Fields that the scene leaves empty ("None"): they stay null instead of getting a blank placeholder.</summary>
		public static void LeaveEmpty(Component component, params string[] fields)
		{
			(component.emptyFields ??= new System.Collections.Generic.HashSet<string>()).UnionWith(fields);
		}

		/// <summary>One frame: time, fixed steps (physics), Update, coroutines, LateUpdate, end-of-frame destroys, pending scene loads.</summary>
		public static void Frame(float dt = 1f / 60f) { Engine.Frame(dt); }

		public static void Run(float seconds, float dt = 1f / 60f)
		{
			for (float t = 0; t < seconds - dt * 0.001f; t += dt) Engine.Frame(dt);
		}

		/// <summary>Input.GetKeyDown(key) is true during the next frame only.</summary>
		public static void PressKey(KeyCode key) { Input.Press(key); }

		/// <summary>Destroys everything, clears the scene and resource registries, time back to 0.</summary>
		public static void Reset() { Engine.Reset(); }
	}
}
