using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>tutorial: the overlay canvas; its blockers share one parent that the screen resizes.</summary>
		static void Tutorial()
		{
			var go = new GameObject("TutorialCanvas");
			go.AddComponent<Canvas>();
			var tutorial = go.AddComponent<TutorialScreen>();
			var blockers = Child(go, "Blockers");
			blockers.AddComponent<RectTransform>();
			tutorial.blockLeft = Child(blockers, "blockLeft").AddComponent<RectTransform>();
			tutorial.blockRight = Child(blockers, "blockRight").AddComponent<RectTransform>();
			tutorial.blockTop = Child(blockers, "blockTop").AddComponent<RectTransform>();
			tutorial.blockBottom = Child(blockers, "blockBottom").AddComponent<RectTransform>();
			tutorial.skipTutorial = Child(go, "skipTutorial", false).AddComponent<PopupDialog>();
		}
	}
}
