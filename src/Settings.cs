/*
 * Drives the settings screen. Sliders for music and sound volume mirror the player's saved
 * settings, each with a text label. Buttons open the Facebook tab, the credits, a social page, or
 * a prefilled help or feedback email. Values are read from player settings when the screen is
 * enabled and saved when it is disabled, while slider changes go to the settings at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Brameren;

public class Settings : MonoBehaviour
{
	private readonly string TWITTER_URL = "http://links.example/twitter";

	public Slider soundVolumeSlider;
	public Slider musicVolumeSlider;

	public Text soundVolumeValue;
	public Text musicVolumeValue;

	void Start()
	{
		MetaGame.Create();
	}

	void OnEnable()
	{
		// Sliders are set before the labels, and the labels use the stored values.
		musicVolumeSlider.value = MetaGame.player.gameSettings.musicVolume;
		soundVolumeSlider.value = MetaGame.player.gameSettings.soundVolume;

		SetVolumeValue(soundVolumeValue, MetaGame.player.gameSettings.soundVolume);
		SetVolumeValue(musicVolumeValue, MetaGame.player.gameSettings.musicVolume);
	}

	void OnDisable()
	{
		// Saving happens only here, so volume changes made while the screen is open are written
		// when it closes.
		MetaGame.player.gameSettings.Save();
	}

	public void OnMusicVolumeChanged()
	{
		float newValue = musicVolumeSlider.value;

		SetVolumeValue(musicVolumeValue, newValue);

		MetaGame.player.gameSettings.SetMusicVolume(newValue);
	}

	public void OnSoundVolumeChanged()
	{
		float newValue = soundVolumeSlider.value;

		SetVolumeValue(soundVolumeValue, newValue);

		MetaGame.player.gameSettings.SetSoundVolume(newValue);
	}

	private void SetVolumeValue(Text t, float value)
	{
		// Values under 0.01 show OFF; others show a rounded percentage, for example 0.456 gives
		// 46%.
		if (value >= 0.01f)
		{
			TextDef.Apply(t, string.Format("{0}%", (value * 100.0f).ToString("f0")));
		}
		else
		{
			TextDef.Apply(t, string.Format("OFF"));
		}
	}

	public void OpenFacebookSettings()
	{
        ScreenManager.instance.ShowTab("facebook");
	}

	public void OpenTwitterPage()
	{
		Application.OpenURL(TWITTER_URL);
	}

	public void OpenCredits()
	{
        MetaGame.screens.ShowTab("credits");
	}

	public void GetHelp()
	{
		const string email = "help@support.example";
		// The subject carries Brameren.Dataset.userAssistId in parentheses after the title.
		string subject = "The Muscle Hustle Help (" + Brameren.Dataset.userAssistId + ")";

		const string defaultText = "Hey!\n\nWe really want to help. Please type here information about the issue and any steps we can follow to reproduce it.\n\n";

		DeviceHelper.SendEmail(email, subject, defaultText);
	}

	public void GetFeedback()
	{
		const string email = "feedback@support.example";
		string subject = "The Muscle Hustle Feedback (" + Brameren.Dataset.userAssistId + ")";

		const string defaultText = "Hey!\n\nWe really appreciate your feedback. Please type here anything you would like to share with us.\n\n";

		DeviceHelper.SendEmail(email, subject, defaultText);
	}
}
