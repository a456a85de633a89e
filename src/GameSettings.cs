/*
 * Stores three player settings in PlayerPrefs, with fixed defaults for values never written. Each
 * setter clamps the value, saves at once, then raises its matching static event with the clamped
 * value, so listeners receive what was stored. Every read goes to PlayerPrefs.
 */
using System;
using UnityEngine;

public static class GameSettings
{
    private const string SensKey = "Settings_Sensitivity";
    private const string SfxKey = "Settings_SfxVolume";
    private const string MusicKey = "Settings_MusicVolume";

    public static float Sensitivity
    {
        get => PlayerPrefs.GetFloat(SensKey, 0.3f);
        set
        {
            // Sensitivity is held between 0.05 and 2, so assigning 5 stores and broadcasts 2; the
            // two volumes clamp to 0 to 1 instead.
            value = Mathf.Clamp(value, 0.05f, 2f);
            PlayerPrefs.SetFloat(SensKey, value);
            PlayerPrefs.Save();
            OnSensitivityChanged?.Invoke(value);
        }
    }

    public static float SfxVolume
    {
        get => PlayerPrefs.GetFloat(SfxKey, 0.8f);
        set
        {
            value = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(SfxKey, value);
            PlayerPrefs.Save();
            OnSfxVolumeChanged?.Invoke(value);
        }
    }

    public static float MusicVolume
    {
        get => PlayerPrefs.GetFloat(MusicKey, 0.6f);
        set
        {
            value = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(MusicKey, value);
            PlayerPrefs.Save();
            OnMusicVolumeChanged?.Invoke(value);
        }
    }

    public static event Action<float> OnSensitivityChanged;
    public static event Action<float> OnSfxVolumeChanged;
    public static event Action<float> OnMusicVolumeChanged;
}
