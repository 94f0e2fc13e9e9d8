/*
 * Keeps one audio object alive across scene loads, holding a looping music source and a
 * sound-effect source whose volumes are restored from PlayerPrefs when the first instance wakes.
 * After every scene load it starts or stops the music depending on whether the scene's name is in
 * a configured list. Other scripts reach it through the static Instance to play the click clip and
 * to read or change the two volumes. Each setter updates the live source and saves to PlayerPrefs
 * straight away. Any later copy destroys itself, so only the first instance's fields take effect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ButtonSoundManager : MonoBehaviour
{
    public static ButtonSoundManager Instance;

    [Header("Audio Sources")]
    public AudioSource bgmSource;
    public AudioSource sfxSource;

    [Header("Audio Clips")]
    public AudioClip backgroundMusic;
    public AudioClip buttonClick;

    [Header("Scene Settings")]
    public string[] scenesWithMenuMusic = { "LoadingScene", "MenuScene" };

    private float musicVolume = 1f;
    private float sfxVolume = 1f;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Load saved volume settings (default to 1 if not set)
            musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);
            sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);

            // Apply volume to audio sources
            if (bgmSource != null && backgroundMusic != null)
            {
                // The clip is only assigned here; playback starts in OnSceneLoaded, not in Awake.
                bgmSource.clip = backgroundMusic;
                bgmSource.loop = true;
                bgmSource.volume = musicVolume;
            }

            if (sfxSource != null)
            {
                sfxSource.volume = sfxVolume;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        bool playMenuMusic = false;
        // Matching is by exact scene name, so "MenuScene" keeps the music going while any other
        // name stops it.
        foreach (string sceneName in scenesWithMenuMusic)
        {
            if (scene.name == sceneName)
            {
                playMenuMusic = true;
                break;
            }
        }

        if (playMenuMusic)
        {
            // The isPlaying check stops the track restarting from the beginning when going from
            // one menu-music scene to another, such as LoadingScene to MenuScene.
            if (bgmSource != null && !bgmSource.isPlaying)
            {
                bgmSource.Play();
            }
        }
        else
        {
            if (bgmSource != null && bgmSource.isPlaying)
            {
                bgmSource.Stop();
            }
        }
    }

    public void PlayClick()
    {
        if (sfxSource != null && buttonClick != null)
        {
            // PlayOneShot lets quick repeated clicks overlap instead of cutting each other off.
            sfxSource.PlayOneShot(buttonClick);
        }
    }

    // Control Music and SFX volumes individually
    public void SetMusicVolume(float volume)
    {
        // The value is stored as given and saved at once, so the next Awake reads it back as the
        // starting volume.
        musicVolume = volume;
        bgmSource.volume = volume;
        PlayerPrefs.SetFloat("MusicVolume", volume);
        PlayerPrefs.Save();
    }

    public void SetSFXVolume(float volume)
    {
        sfxVolume = volume;
        sfxSource.volume = volume;
        PlayerPrefs.SetFloat("SFXVolume", volume);
        PlayerPrefs.Save();
    }

    // Getter methods for UI
    public float GetMusicVolume()
    {
        return musicVolume;
    }

    public float GetSFXVolume()
    {
        return sfxVolume;
    }
}
