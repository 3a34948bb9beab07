using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>The prefabs the code loads from Resources.</summary>
		static void Prefabs()
		{
			var fader = EngineHost.CreatePrefab("ScreenFader");
			fader.AddComponent<RectTransform>();
			fader.AddComponent<ScreenFader>();
			EngineHost.RegisterResource("ScreenFader", fader);
		}
	}
}
