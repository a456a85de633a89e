/*
 * Keeps one persistent pair of audio sources, one for one-shot effects and one looping music
 * track, and exposes them through static calls that do nothing until an instance exists. The first
 * instance to wake survives scene loads, and later copies destroy themselves. Volumes are read
 * from GameSettings on wake and then follow its change events while the component is enabled.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioSource musicSource;

    private static AudioManager instance;

    void Awake()
    {
        // A copy arriving with a newly loaded scene removes itself so only the first instance's
        // sources play; the return skips all setup below.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        // Sources left unassigned in the inspector are created on this object, so the static calls
        // always have a source to use.
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
        }
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }

        sfxSource.playOnAwake = false;
        musicSource.playOnAwake = false;
        musicSource.loop = true;

        ApplySettings();
    }

    void OnEnable()
    {
        GameSettings.OnSfxVolumeChanged += OnSfxChanged;
        GameSettings.OnMusicVolumeChanged += OnMusicChanged;
    }

    void OnDisable()
    {
        GameSettings.OnSfxVolumeChanged -= OnSfxChanged;
        GameSettings.OnMusicVolumeChanged -= OnMusicChanged;
    }

    void ApplySettings()
    {
        sfxSource.volume = GameSettings.SfxVolume;
        musicSource.volume = GameSettings.MusicVolume;
    }

    void OnSfxChanged(float vol) => sfxSource.volume = vol;
    void OnMusicChanged(float vol) => musicSource.volume = vol;

    public static void PlaySFX(AudioClip clip)
    {
        // PlayOneShot lets overlapping effects sound together on the single source instead of
        // cutting each other off.
        if (instance != null && clip != null)
            instance.sfxSource.PlayOneShot(clip);
    }

    public static void PlayMusic(AudioClip clip)
    {
        if (instance == null || clip == null) return;
        var src = instance.musicSource;
        // Requesting the track already playing does nothing, so re-entering a scene keeps music
        // playing without restarting it; a stopped one starts again.
        if (src.clip == clip && src.isPlaying) return;
        src.clip = clip;
        src.Play();
    }

    public static void StopMusic()
    {
        if (instance != null) instance.musicSource.Stop();
    }
}
