/*
 * Keeps music and sound volume levels, saves them to and loads them from PlayerPrefs, and pushes
 * them to the Mixer singleton as groups of mixer tags. Load reads the stored values and then calls
 * Apply, so the mixer matches what was loaded; Save only writes and leaves the mixer alone.
 */
using UnityEngine;

public class GameSettings
{
    public float musicVolume = 0.35f;
    public float soundVolume = 1f;

    public void Save()
    {
        PlayerPrefs.SetFloat("musicvol", musicVolume);
        PlayerPrefs.SetFloat("soundvol", soundVolume);
    }

    public void Load()
    {
        // When no value has been saved yet, these fallbacks (0.45 music, 0.8 sound) are used
        // rather than the field initializers.
        musicVolume = PlayerPrefs.GetFloat("musicvol", 0.45f);
        soundVolume = PlayerPrefs.GetFloat("soundvol", 0.8f);

        Apply();
    }

    public void Apply()
    {
        // This 2 lines will take care of adjusting the mixer volumes to enable/disable song and sounds
        SetSoundVolume(soundVolume);
        SetMusicVolume(musicVolume);
    }

    public void SetMusicVolume(float volume)
    {
        // The field is stored even when no Mixer exists yet, so a later Apply can still push the
        // value.
        musicVolume = volume;

        if (Mixer.instance != null)
        {
            Mixer.instance.SetLevelForTag("UIMusic", volume);
            Mixer.instance.SetLevelForTag("UIJingle", volume);
            Mixer.instance.SetLevelForTag("MinigameMusic", volume);
            Mixer.instance.SetLevelForTag("MinigameJingle", volume);
        }
    }

    public void SetSoundVolume(float volume)
    {
        soundVolume = volume;

        if (Mixer.instance != null)
        {
            Mixer.instance.SetLevelForTag("MinigameEffects", volume);
            Mixer.instance.SetLevelForTag("Commentary", volume);
            Mixer.instance.SetLevelForTag("UIEffects", volume);
        }
    }

}
