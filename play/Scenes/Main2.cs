using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// main2: the Screen Manager (with its camera, the header it toggles and the dialogs it shows by
		/// name, hidden under the dialog backdrop), the EventSystem and UIAudio.
		/// </summary>
		static void Main2()
		{
			var go = new GameObject("Screen Manager");
			go.AddComponent<Camera>();
			var screens = go.AddComponent<ScreenManager>();

			screens.topHeader = Child(go, "Header");
			screens.titleObject = Child(screens.topHeader, "Title");
			screens.titleText = Child(screens.titleObject, "TitleText").AddComponent<Text>();
			screens.rightButton = Child(screens.topHeader, "RightButton");
			screens.rightButton.AddComponent<Image>();
			screens.rightButton.AddComponent<Button>().onClick.AddListener(screens.OnRightTitleButton);
			screens.rightButtonText = Child(screens.rightButton, "rightButtonText").AddComponent<Text>();
			screens.rightText = Child(screens.topHeader, "rightText").AddComponent<Text>();

			screens.dialogsUI = Child(go, "Dialogs", false);
			var store = GlobalStore(screens);
			screens.dialogs = new[] {
				Child(screens.dialogsUI, "InProgress", false),
				Dialog(screens.dialogsUI, "ConnectionError", "ConnectionError"),
				Dialog(screens.dialogsUI, "Maintenance", "MaintenanceDialog"),
				Dialog(screens.dialogsUI, "ForceUpgrade", "ForceUpgradeDialog"),
				PackOffer(screens.dialogsUI, store),
				Dialog(screens.dialogsUI, "FreeWrestler", "FreeWrestler"),
				Dialog(screens.dialogsUI, "PrevFbAccountFound", "PrevFbAccountDialog"),
				Dialog(screens.dialogsUI, "ShareToFacebook", "ShareToFacebook"),
			};

			new GameObject("EventSystem").AddComponent<EventSystem>();
			var audio = new GameObject("UIAudio").AddComponent<UIAudio>();
			// the sound a counting number loops (AnimatedCounter loops the sequence's first clip)
			audio.eorGrowingNumber = Child(audio.gameObject, "eorGrowingNumber").AddComponent<AudioSequence>();
			audio.eorGrowingNumber.clips = new[] { new AudioSequence.Clip { clips = new[] { new AudioClip() }, tag = "UIEffects" } };
			// the end-of-round screen's cash counter and XP bars loop theirs too
			audio.eorMoneySpitOut = Child(audio.gameObject, "eorMoneySpitOut").AddComponent<AudioSequence>();
			audio.eorMoneySpitOut.clips = audio.eorGrowingNumber.clips;
			audio.eorGrowingBar = Child(audio.gameObject, "eorGrowingBar").AddComponent<AudioSequence>();
			audio.eorGrowingBar.clips = audio.eorGrowingNumber.clips;
		}

		static GameObject Dialog(GameObject parent, string name, string component)
		{
			var go = Child(parent, name, false);
			Add(go, component);
			return go;
		}
	}
}
