using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabstartscreen: the start screen's canvas. What its boot shows (play, accept, terms, privacy,
		/// settings) and its popups start hidden, as the screen expects; the back key leaves the game.
		/// </summary>
		static void TabStartScreen()
		{
			var go = new GameObject("Canvas(tabstartscreen)");
			go.AddComponent<Canvas>();
			var screen = go.AddComponent<StartScreen>();
			Helper(go, ScreenHelper.Action.Exit).showBackButton = false;
			screen.play = Child(go, "play", false);
			screen.play.AddComponent<Button>();
			screen.accept = Child(go, "accept", false);
			screen.terms = Child(go, "terms", false);
			screen.privacy = Child(go, "privacy", false);
			screen.settings = Child(go, "settings", false);
			screen.surveyPopup = Child(go, "surveyPopup", false);
			screen.surveyPopupPrompt = Child(screen.surveyPopup, "surveyPopupPrompt");
			screen.surveyPopupRewards = Child(screen.surveyPopupPrompt, "surveyPopupRewards").AddComponent<Text>();
			screen.surveyPopupThanks = Child(screen.surveyPopup, "surveyPopupThanks");
			screen.houseAdDialog = HouseAdPopup(go);
		}

		/// <summary>
		/// The house-ad popup: its buttons run the dialog's handler and then hide the popup (the handlers
		/// leave that to the scene), which lets the start screen offer the next ad.
		/// </summary>
		static HouseAdDialog HouseAdPopup(GameObject parent)
		{
			var dialog = Child(parent, "HouseAdDialog", false).AddComponent<HouseAdDialog>();
			dialog.actionButton = Child(dialog.gameObject, "actionButton");
			dialog.houseAdActionButtonText = Child(dialog.actionButton, "actionText").AddComponent<Text>();
			dialog.gachaButton = Child(dialog.gameObject, "gachaButton");
			dialog.gachaPriceText = Child(dialog.gachaButton, "gachaPrice").AddComponent<Text>();
			dialog.gachaCashIcon = Child(dialog.gachaButton, "cashIcon").AddComponent<Image>();
			dialog.gachaGoldIcon = Child(dialog.gachaButton, "goldIcon").AddComponent<Image>();
			var close = Child(dialog.gameObject, "closeButton");
			foreach (var button in new[] { dialog.actionButton, dialog.gachaButton, close })
			{
				var onClick = button.AddComponent<Button>().onClick;
				if (button == close)
					onClick.AddListener(dialog.OnClose);
				else
					onClick.AddListener(dialog.OnAction);
				onClick.AddListener(() => dialog.gameObject.SetActive(false));
			}
			return dialog;
		}

		/// <summary>A tab the start screen preloads; its page is not built yet.</summary>
		static void Tab(string id)
		{
			new GameObject("Canvas(tab" + id + ")").AddComponent<Canvas>();
		}
	}
}
