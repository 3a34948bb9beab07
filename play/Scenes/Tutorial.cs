using UnityEngine;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tutorial: the overlay canvas, kept across scene loads. The TutorialScreen (the blockers, which share
		/// one parent that the screen resizes) is its child, which the screen hides while no helper runs, so
		/// the canvas itself stays findable by name; the skip dialog sits beside it.
		/// </summary>
		static void Tutorial()
		{
			var go = new GameObject("TutorialCanvas");
			go.AddComponent<Canvas>();
			var screen = Child(go, "TutorialScreen");
			var tutorial = screen.AddComponent<TutorialScreen>();
			var blockers = Child(screen, "Blockers");
			blockers.AddComponent<RectTransform>();
			tutorial.blockLeft = Child(blockers, "blockLeft").AddComponent<RectTransform>();
			tutorial.blockRight = Child(blockers, "blockRight").AddComponent<RectTransform>();
			tutorial.blockTop = Child(blockers, "blockTop").AddComponent<RectTransform>();
			tutorial.blockBottom = Child(blockers, "blockBottom").AddComponent<RectTransform>();
			tutorial.skipTutorial = Popup(go, "skipTutorial");
		}
	}
}
