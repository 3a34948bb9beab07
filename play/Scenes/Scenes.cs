using UnityEngine;

namespace Play
{
	/// <summary>
	/// The scenes the code loads by name, one builder each (Scenes/&lt;scene&gt;.cs). A builder makes only
	/// the objects the code looks up by name or type, with the components that drive them; the engine
	/// fills every other field with a blank placeholder after the builder returns.
	/// </summary>
	public static partial class Scenes
	{
		public const string first = "Splash";

		public static void Register()
		{
			EngineHost.RegisterScene(first, Splash);
			EngineHost.RegisterScene("Start", Start);
			EngineHost.RegisterScene("main2", Main2);
			EngineHost.RegisterScene("tabstartscreen", TabStartScreen);
			EngineHost.RegisterScene("tutorial", Tutorial);
			EngineHost.RegisterScene("tabmap", () => Tab("map"));
			EngineHost.RegisterScene("tabsquadselection", () => Tab("squadselection"));
			Prefabs();
		}

		static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>Adds a component by its type name, as a scene file names its scripts (some are internal to the game).</summary>
		static Component Add(GameObject go, string type)
		{
			return go.AddComponent(typeof(MetaGame).Assembly.GetType(type, true));
		}
	}
}
