/*
 * Runs the in-match pause overlay. Showing it sets a static Pause flag, stops time and audio,
 * fills in the match title and volume sliders, and turns on messenger autoreconnect. Continue and
 * ConfirmQuit undo the time and audio changes and save settings, and quitting also ends the match.
 * The back button is hooked up only in single mode; it closes the quit dialog, resumes, or pauses,
 * depending on what is on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour
{
    public GameObject pauseMenu;
    public PopupDialog quitDialog;
    public Match match;
    public ScreenHelper screenHelper;
    public Slider soundVolumeSlider, musicVolumeSlider;
    public Text soundVolumeValue, musicVolumeValue;
    public Text matchTitle;
    public Text quitButtonText;
    public GameObject debugPanel;
    /// <summary>
    /// Static, so it outlives this menu and is shared by every instance; OnApplicationPause reads
    /// it when the app resumes.
    /// </summary>
    public static bool Pause = false;
    public void OnMusicVolumeChanged()
    {
        float newValue = musicVolumeSlider.value;
        SetVolumeValue(musicVolumeValue, newValue);
        if (MetaGame.player != null)
            MetaGame.player.gameSettings.SetMusicVolume(newValue);
    }
    public void OnSoundVolumeChanged()
    {
        float newValue = soundVolumeSlider.value;
        SetVolumeValue(soundVolumeValue, newValue);
        if (MetaGame.player != null)
            MetaGame.player.gameSettings.SetSoundVolume(newValue);
    }
    void SetVolumeValue(Text t, float value)
    {
        // Slider values are fractions: 0.5 shows 50%, and anything at or below 0.01 shows OFF.
        if (value > 0.01f) {
            TextDef.Apply(t, string.Format("{0}%", (value*100f).ToString("f0")));
        }
        else {
            TextDef.Apply(t, string.Format("OFF"));
        }
    }
    void Start()
    {
        pauseMenu.SetActive(false);
        quitDialog.Hide();
        if (Arena.instance.mode == GameMode.Single) {
            screenHelper.onBackButton += OnBackButton;
        }
        if (SingletonComponent<BoutProgress>.instance.IsTutorialBout()) {
            TextDef.Apply(quitButtonText, "SKIP TUTORIAL");
        }
        debugPanel.SetActive(false);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only run if the game isn't in simulation mode, or could be entering simulation (training / tournament)
        if (SingletonComponent<Simulation>.Exists) return;
        // Skipped during a tournament that has no round yet, as it is when a Simulation exists.
        if (MetaGame.minigameMode == Minigames.Mode.Tournament && MetaGame.round == null) return;
        if (pauseStatus) {
			if (Match.instance.CanPause()) ShowPauseMenu();
        }
        else {
            // Resuming the app while the menu is still up keeps the audio listener paused.
            if (Pause) AudioListener.pause = true;
        }
    }
    public void ShowPauseMenu()
    {
        pauseMenu.SetActive(true);
		
		Pause = true;
        Time.timeScale = 0;
        // While paused and the match is not complete, timeScale is set back to zero on each call,
        // overriding anything that raised it; the loop stops once Pause is cleared or the match
        // ends.
        EventUtils.CallUntilFalse(() => {
			if (Pause && !match.IsComplete()) {
				Time.timeScale = 0;
				return true;
			}
			return false;
		});
			
        AudioListener.pause = true;
        // roundNumber is zero-based, so the second of five rounds shows as 2/5 after the uppercase
        // bout name.
        matchTitle.text = string.Format("{0} {1}/{2}", SingletonComponent<BoutProgress>.instance.boutDef.nameEn.ToUpper(),
            SingletonComponent<BoutProgress>.instance.roundNumber + 1, SingletonComponent<BoutProgress>.instance.boutDef.rounds.Count);
        musicVolumeSlider.value = MetaGame.player.gameSettings.musicVolume;
        soundVolumeSlider.value = MetaGame.player.gameSettings.soundVolume;
        SetVolumeValue(soundVolumeValue, MetaGame.player.gameSettings.soundVolume);
        SetVolumeValue(musicVolumeValue, MetaGame.player.gameSettings.musicVolume);

        MetaGame.meta.messenger.autoreconnect = true;
    }
    public void OnContinue()
    {
        Pause = false;
        Time.timeScale = 1;
        AudioListener.pause = false;
        pauseMenu.SetActive(false);
        quitDialog.Hide();
        MetaGame.player.gameSettings.Save();

        // Autoreconnect is turned back off only when a round exists and its result is still
        // incomplete; otherwise it stays on.
        if (MetaGame.round != null && MetaGame.round.result == WorldRoundResult.Incomplete)
            MetaGame.meta.messenger.autoreconnect = false;
    }
    public void ShowQuitDialog()
    {
        pauseMenu.SetActive(false);
        if (SingletonComponent<BoutProgress>.instance.IsTutorialBout()) {
			// Both choices dismiss the dialog first, which reopens the pause menu; confirming then
			// quits, which hides the menu again.
			TutorialScreen.ShowSkipTutorialDialog(
				() => { DismissQuitDialog(); ConfirmQuit(); },
				() => { DismissQuitDialog(); }
			);
        }
        else quitDialog.Show("QUIT GAME", "<color=#ff3333>ALL WRESTLERS ON YOUR TEAM WILL BECOME K.O.!</color>\nARE YOU SURE YOU WANT TO QUIT?",
            ConfirmQuit, DismissQuitDialog);
    }
    public void ConfirmQuit()
    {
        Pause = false;
        Time.timeScale = 1;
        AudioListener.pause = false;
        if (quitDialog)
            quitDialog.Hide();
        if (pauseMenu)
            pauseMenu.SetActive(false);
        MetaGame.player.gameSettings.Save();
        match.Quit();
    }
    public void DismissQuitDialog()
    {
        quitDialog.Hide();
        pauseMenu.SetActive(true);
    }
    void OnBackButton()
    {
        // Order matters. An open quit dialog is closed first. A visible pause menu, continue
        // dialog or tooltip resumes play. Only when none of these is up does the menu open, and
        // only if the match allows pausing.
        if (quitDialog.gameObject.activeSelf) {
            DismissQuitDialog();
            return;
        }
        else if (pauseMenu.activeSelf || match.continueDialog.activeSelf || match.toolTips.gameObject.activeSelf) {
            OnContinue();
            return;
        }
        else {
            if (match.CanPause())
                ShowPauseMenu();
        }
    }
}
