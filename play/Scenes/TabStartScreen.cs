using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabstartscreen: the start screen's canvas. What its boot shows (play, accept, terms, privacy,
		/// settings) and its popups start hidden, as the screen expects.
		/// </summary>
		static void TabStartScreen()
		{
			var go = new GameObject("Canvas(tabstartscreen)");
			go.AddComponent<Canvas>();
			var screen = go.AddComponent<StartScreen>();
			screen.play = Child(go, "play", false);
			screen.play.AddComponent<Button>();
			screen.accept = Child(go, "accept", false);
			screen.terms = Child(go, "terms", false);
			screen.privacy = Child(go, "privacy", false);
			screen.settings = Child(go, "settings", false);
			screen.surveyPopup = Child(go, "surveyPopup", false);
			screen.houseAdDialog = Child(go, "HouseAdDialog", false).AddComponent<HouseAdDialog>();
		}

		/// <summary>A tab the start screen preloads; its page is not built yet.</summary>
		static void Tab(string id)
		{
			new GameObject("Canvas(tab" + id + ")").AddComponent<Canvas>();
		}
	}
}
