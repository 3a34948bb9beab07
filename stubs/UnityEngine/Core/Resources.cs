// Part of the stand-in of the Unity engine: Resources (what the host registered, text files from its folder, blank art).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".csv", ".txt", ".json", ".bytes" };
		static readonly Type[] art = { typeof(Sprite), typeof(Texture2D), typeof(Texture), typeof(AudioClip), typeof(Material) };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			Object asset;
			if (registered.TryGetValue(path, out asset)) {
				if (type.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			}
			if (type.IsAssignableFrom(typeof(TextAsset)) && EngineHost.resourcesFolder != null)
				foreach (string ext in textExtensions) {
					string file = Path.Combine(EngineHost.resourcesFolder, path + ext);
					if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
				}
			// A missing Sprite, Texture2D, Texture, AudioClip or Material gives a new blank object
			// named after the path's last part here, unlike Unity, which returns null.
			if (Array.IndexOf(art, type) >= 0) {
				Object blank = (Object)Activator.CreateInstance(type, true);
				blank.name = Path.GetFileName(path);
				return blank;
			}
			return null;
		}

		/// <summary>The registered assets of that type at the path or below it.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> found = new List<T>();
			foreach (KeyValuePair<string, Object> kv in registered)
				if ((kv.Key == path || kv.Key.StartsWith(path + "/")) && kv.Value is T t) found.Add(t);
			return found.ToArray();
		}
	}
}
