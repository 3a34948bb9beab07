using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabdebug: the developer tools. The debug menu and the profiles screen are siblings (each hides
		/// itself to show the other), the debug settings panel builds its controls from the DebugSettings
		/// fields, and its explanations go to a panel beside it.
		/// </summary>
		static void DebugTab()
		{
			var go = new GameObject("Canvas(tabdebug)");
			go.AddComponent<Canvas>();

			var menuGo = Child(go, "DebugMenu");
			menuGo.AddComponent<ScreenHelper>();
			var menu = menuGo.AddComponent<DebugMenu>();
			menu.confirmDialog = Child(menuGo, "confirmDialog", false).AddComponent<PopupDialog>();

			var profilesGo = Child(go, "ProfilesScreen", false);
			profilesGo.AddComponent<ScreenHelper>().backButtonAction = ScreenHelper.Action.Custom;
			var profiles = menu.profilesScreen = profilesGo.AddComponent<ProfilesScreen>();
			profiles.debugMenu = menu;
			profiles.listRoot = Child(profilesGo, "list").transform;
			profiles.template = Child(profiles.listRoot.gameObject, "profile");
			profiles.template.AddComponent<ProfilesItem>().profilesScreen = profiles;
			profiles.popupDialog = Child(profilesGo, "popupDialog", false);
			profiles.info1 = Child(profiles.popupDialog, "info1").AddComponent<Text>();
			profiles.info2 = Child(profiles.popupDialog, "info2").AddComponent<Text>();
			profiles.info3 = Child(profiles.popupDialog, "info3").AddComponent<Text>();
			profiles.info4 = Child(profiles.popupDialog, "info4").AddComponent<Text>();
			profiles.resultDialog = Child(profilesGo, "resultDialog", false);
			profiles.resultText = Child(profiles.resultDialog, "resultText").AddComponent<Text>();

			var settingsGo = Child(go, "DebugSettings");
			settingsGo.AddComponent<RectTransform>();
			var settings = settingsGo.AddComponent<DebugSettingsUI>();
			settings.explanationPanel = Child(go, "explanationPanel", false).AddComponent<RectTransform>();
			Child(settings.explanationPanel.gameObject, "ExplanationText").AddComponent<Text>();
		}

		/// <summary>The prefabs the debug settings panel is made of: a row, and a labelled slider or toggle with its explanation.</summary>
		static void DebugSettingsPrefabs()
		{
			var row = EngineHost.CreatePrefab("DebugControlContainer");
			row.AddComponent<RectTransform>();
			EngineHost.RegisterResource("DebugControlContainer", row);

			var slider = SettingPanel("FloatSliderPanel");
			Child(slider, "Slider").AddComponent<Slider>();
			Child(slider, "ValueText").AddComponent<Text>();

			var toggle = SettingPanel("TogglePanel");
			Child(toggle, "Toggle").AddComponent<Toggle>();
		}

		/// <summary>A setting's panel as DebugSettingAttribute.AddUI fills it: its label and explanation button; registered by its name.</summary>
		static GameObject SettingPanel(string name)
		{
			var panel = EngineHost.CreatePrefab(name);
			panel.AddComponent<RectTransform>();
			panel.AddComponent<Explicable>();
			Child(panel, "Label").AddComponent<Text>();
			Child(panel, "ExplanationButton").AddComponent<Button>();
			EngineHost.RegisterResource(name, panel);
			return panel;
		}
	}
}
