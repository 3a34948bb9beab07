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
			screens.rightButton.AddComponent<Button>();

			screens.dialogsUI = Child(go, "Dialogs", false);
			screens.dialogs = new[] {
				Child(screens.dialogsUI, "InProgress", false),
				Dialog(screens.dialogsUI, "ConnectionError", "ConnectionError"),
				Dialog(screens.dialogsUI, "Maintenance", "MaintenanceDialog"),
				Dialog(screens.dialogsUI, "ForceUpgrade", "ForceUpgradeDialog"),
				Dialog(screens.dialogsUI, "PackDialog", "PackDialog"),
				Dialog(screens.dialogsUI, "FreeWrestler", "FreeWrestler"),
				Dialog(screens.dialogsUI, "PrevFbAccountFound", "PrevFbAccountDialog"),
				Dialog(screens.dialogsUI, "ShareToFacebook", "ShareToFacebook"),
			};

			new GameObject("EventSystem").AddComponent<EventSystem>();
			new GameObject("UIAudio").AddComponent<UIAudio>();
		}

		static GameObject Dialog(GameObject parent, string name, string component)
		{
			var go = Child(parent, name, false);
			Add(go, component);
			return go;
		}
	}
}
