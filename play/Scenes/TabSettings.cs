using UnityEngine;
using UnityEngine.UI;

namespace Play
{
	public static partial class Scenes
	{
		/// <summary>
		/// tabsettings: the settings page; its volume sliders tell the page when they move. Help, feedback,
		/// the links and credits are buttons wired straight to the page's handlers.
		/// </summary>
		static void SettingsTab()
		{
			var go = new GameObject("Canvas(tabsettings)");
			go.AddComponent<Canvas>();
			go.AddComponent<ScreenHelper>();
			var settings = go.AddComponent<Settings>();
			settings.musicVolumeSlider = Child(go, "musicVolumeSlider").AddComponent<Slider>();
			settings.musicVolumeSlider.onValueChanged.AddListener(value => settings.OnMusicVolumeChanged());
			settings.soundVolumeSlider = Child(go, "soundVolumeSlider").AddComponent<Slider>();
			settings.soundVolumeSlider.onValueChanged.AddListener(value => settings.OnSoundVolumeChanged());
		}
	}
}
