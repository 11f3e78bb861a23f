/*
 * Central sound player that routes clips to AudioSources and sets three mixer groups' volumes from
 * linear slider values. Sound effects are looked up by clip name in inspector lists, then handed
 * to the static PlaySFX with a source picked from a pool, a fixed loop source or a dedicated UI
 * source. Music goes through one source: PlayMusicTrack and the fade coroutines call each other,
 * so switching tracks fades the old one to silence and then fades the new one in. Volumes saved in
 * PlayerPrefs are applied one frame after start. The instance is found lazily so the static
 * PlaySFX works from anywhere.
 */
using UnityEngine.Audio;
using UnityEngine;
using System.Collections;

public class SFXManager : MonoBehaviour
{
    public enum SFXType
    {
        UI = 0,
        Environment = 1,
        Music = 2,
    }

    private static SFXManager _instance;
    [SerializeField] private AudioMixerGroup environmentMixer;
    [SerializeField] private AudioMixerGroup uiMixer;
    [SerializeField] private AudioMixerGroup musicMixer;

    [SerializeField] private AudioSource defaultAudioSource;
    [SerializeField] private AudioSource[] backupAudioSource;
    [SerializeField] private AudioSource[] lowerVolumeSources;
    [SerializeField] private AudioSource[] alternatePitchSources;
    [SerializeField] AudioSource musicAudioSource;

    public System.Collections.Generic.List<AudioClip> uiSFX;
    public System.Collections.Generic.List<AudioClip> environmentSFX;
    public System.Collections.Generic.List<AudioClip> musicSFX;



    /// <summary>
    /// UI SFX
    /// </summary>
    [SerializeField] private AudioSource dialoguePop;
    [SerializeField] private AudioSource buttonPop;
    [SerializeField] private AudioSource failed;
    [SerializeField] private AudioSource getItem;
    [SerializeField] private AudioSource useItem;
    [SerializeField] private AudioSource confirm;
    [SerializeField] private AudioSource eat;
    [SerializeField] private AudioSource deathTone;

    [SerializeField] private AudioSource looping;
    [SerializeField] private AudioSource looping2;

    /// <summary>
    /// Linear 0 to 1 values last passed to the setters; the getters return these, not decibels.
    /// </summary>
    float environmentVolume = 0f;
    float uiVolume = 0f;
    float musicVolume = 0f;


    /// <summary>
    /// Returns the cached manager, searching the scene on first use or after the cached one is
    /// destroyed.
    /// </summary>
    public static SFXManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<SFXManager>();
            }
            return _instance;
        }
    }

    public float GetEnvironmentVolume()
    {
        return environmentVolume;
    }

    public float GetUIVolume()
    {
        return uiVolume;
    }

    public float GetMusicVolume()
    {
        return musicVolume;
    }

    private void Awake()
    {
        // If the lazy lookup resolved to another manager, this duplicate removes its own
        // component.
        if (instance != this)
        {
            Destroy(this);
        }
    }

    IEnumerator Start()
    {
        // Waits one frame before touching the mixers; a missing preference defaults to 0.5.
        yield return null;
        SetMusicVolume(PlayerPrefs.GetFloat("MusicVolume", 0.5f));
        SetEnvironmentVolume(PlayerPrefs.GetFloat("SFXVolume", 0.5f));
        SetUIVolume(uiVolume = PlayerPrefs.GetFloat("UIVolume", 0.5f));
    }

    public void SetMusicVolume(float volume)
    {
        musicVolume = volume;
        // Converts linear gain to decibels: 1 gives 0 dB, 0.5 about -6 dB, 0.1 gives -20 dB. Zero
        // is handled apart because Log10(0) is negative infinity, and -80 dB is the mixer's floor.
        if(volume != 0)
        {
            musicMixer.audioMixer.SetFloat("MusicVolume", Mathf.Log10(volume) * 20);
        }
        else
        {
            musicMixer.audioMixer.SetFloat("MusicVolume", -80);
        }
    }

    public void SetEnvironmentVolume(float volume)
    {
        environmentVolume = volume;

        // Same conversion as SetMusicVolume, written to the exposed "SFXVolume" mixer parameter.
        if (volume != 0)
        {
            environmentMixer.audioMixer.SetFloat("SFXVolume", Mathf.Log10(volume) * 20);
        }
        else
        {
            environmentMixer.audioMixer.SetFloat("SFXVolume", -80);
        }
    }

    public void SetUIVolume(float volume)
    {
        uiVolume = volume;

        if(volume != 0)
        {
            uiMixer.audioMixer.SetFloat("UIVolume", Mathf.Log10(volume)*20);
        }
        else
        {
            uiMixer.audioMixer.SetFloat("UIVolume", -80);
        }
    }

    public void PlayEnvironmentSFX(string sfxName)
    {
        // Plays the first clip whose name matches exactly on a pooled source; an unknown name
        // plays nothing and logs nothing.
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                PlaySFX(clip, false, GetAvailableSource(), 1f);
                return;
            }
        }
    }

    public void PlayEnvironmentSFX(string sfxName, float volume)
    {
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                PlaySFX(clip, false, GetAvailableSource(), volume);
                return;
            }
        }
    }

    public void PlayLoopingSFX(string sfxName, float volume = 1f)
    {
        // Every matching clip goes to the shared looping source with waitToFinish false, so each
        // replaces the last and only the final match is heard.
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                PlaySFX(clip, false, looping, volume);
            }
        }
    }

    /// <summary>
    /// A call with only a name and a volume binds to the overload above, because C# prefers the
    /// candidate that needs no default argument filled in; passing second explicitly selects this
    /// one.
    /// </summary>
    public void PlayLoopingSFX(string sfxName, float volume, bool second = false)
    {
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                if (!second)
                {
                    PlaySFX(clip, false, looping, volume);
                }
                else
                {
                    PlaySFX(clip, false, looping2, volume);
                }
            }
        }
    }

    public void FadeInLoop(float duration)
    {
        StartCoroutine(FadeInSFX(duration));
    }

    public void FadeOutLoop(float duration)
    {
        StartCoroutine(FadeOutSFX(duration));
    }

    public void StopLoop()
    {
        looping.Stop();
    }

    public void PlayEnvironmentSFX(string sfxName, int backup)
    {
        // Unlike the plain overload this does not stop at the first match, so each clip with the
        // name is sent to a freshly picked source.
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                PlaySFX(clip, false, GetAvailableSource(), 1f);
            }
        }
    }

    public void PlayLowVolumeSFX(string sfxName)
    {
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                PlaySFX(clip, false, GetAvailableLowVolume(), 1f);
            }
        }
    }

    public void PlayPitch(string sfxName, float pitch)
    {
        foreach (AudioClip clip in environmentSFX)
        {
            if (clip.name == sfxName)
            {
                AudioSource source = GetAvailablePitchSource();
                // The pitch stays on the chosen source after the clip ends, so later plays on that
                // source inherit it.
                source.pitch = pitch;
                PlaySFX(clip, false, source, 1f);
            }
        }
    }

    public void DelayEnvironmentSFX(string sfxName, float delay)
    {
        StartCoroutine(StartDelay(sfxName, delay));
    }

    IEnumerator StartDelay(string sfxName, float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayEnvironmentSFX(sfxName);
    }

    /// <summary>
    /// Returns the first idle backup source; when all are busy the default source is returned and
    /// the new clip cuts off whatever it was playing.
    /// </summary>
    public AudioSource GetAvailableSource()
    {
        for (int i = 0; i < backupAudioSource.Length; i++)
        {
            if (!backupAudioSource[i].isPlaying)
            {
                return backupAudioSource[i];
            }
        }

        return defaultAudioSource;
    }

    public AudioSource GetAvailableLowVolume()
    {
        for (int i = 0; i < lowerVolumeSources.Length; i++)
        {
            if (!lowerVolumeSources[i].isPlaying)
            {
                return lowerVolumeSources[i];
            }
        }

        return defaultAudioSource;
    }

    public AudioSource GetAvailablePitchSource()
    {
        for (int i = 0; i < alternatePitchSources.Length; i++)
        {
            if (!alternatePitchSources[i].isPlaying)
            {
                return alternatePitchSources[i];
            }
        }

        // When every pitch source is busy the first one is reused; an empty array makes this index
        // throw.
        return alternatePitchSources[0];
    }


    /// <summary>
    /// Plays a clip with default values, on the default source if none is given
    /// </summary>
    public static void PlaySFX(AudioClip sfx, bool waitToFinish = true, AudioSource audioSource = null, float volume = 1f)
    {
        if (audioSource == null)
            audioSource = instance.defaultAudioSource;
        if (audioSource == null)
            Debug.LogError("No audio source");

        // With waitToFinish true a busy source is left alone and the clip is dropped, not queued.
        if (!audioSource.isPlaying || !waitToFinish)
        {
            audioSource.volume = volume;
            audioSource.clip = sfx;
            audioSource.Play();
        }
    }

    public void PlayMusicTrack(string trackName)
    {
        PlayMusicTrack(trackName, 1f, 1f);
    }


    public void PlayMusicTrack(string trackName, float fadeDuration, float volume)
    {
        // Music counts as playing only while its source volume is above zero. The same track is
        // left alone; a different one fades out first, and FadeOutMusicCoroutine calls back here
        // at volume 0, which then falls through to the lookup below. Example: track A at 1,
        // request B with fade 2: A fades over 2 s, then B starts and fades in over 2 s.
        if(musicAudioSource.volume > 0 && musicAudioSource.clip != null)
        {
            if(trackName != musicAudioSource.clip.name)
            {
                FadeOutMusic(fadeDuration, trackName, volume);
            }
            return;
        }

        foreach (AudioClip track in musicSFX)
        {
            if (track.name == trackName)
            {
                PlayMusic(track, musicAudioSource);
                // A duration of zero or less sets the target volume at once instead of starting a
                // fade.
                if (fadeDuration > 0)
                {
                    FadeInMusic(fadeDuration, volume);
                }
                else
                {
                    musicAudioSource.volume = volume;
                }
                return;
            }
        }

        Debug.LogError("Couldnt find music track " + trackName);
    }

    public static void PlayMusic(AudioClip track, AudioSource musicSource)
    {
        musicSource.clip = track;
        musicSource.Play();
    }

    public void StopMusic()
    {
        // Only silences the source; the clip keeps running, and PlayMusicTrack then treats the
        // music as stopped and starts the requested track from the lookup.
        musicAudioSource.volume = 0;
    }

    public string CurrentTrackName()
    {
        // "None" is the same sentinel FadeOutMusic uses for no follow-up track.
        if (musicAudioSource.clip == null)
            return "None";
        return musicAudioSource.clip.name;
    }

    public void FadeOutMusic(float duration = 1f, string fadeInTrack = "None", float volume = 1f)
    {
        StartCoroutine(FadeOutMusicCoroutine(duration, fadeInTrack, volume));
    }

    public void FadeInMusic(float duration, float volume = 1f)
    {
        StartCoroutine(FadeInMusicCoroutine(duration, volume));
    }

    /// <summary>
    /// When window change, pause music
    /// </summary>
    /// <param name="hasFocus"></param>
    public void SetFocusMusic(bool hasFocus)
    {
        if (hasFocus == false)
        {
            musicAudioSource.Pause();
        }
        else
        {
            musicAudioSource.UnPause();
        }
    }



    IEnumerator FadeOutMusicCoroutine(float duration, string fadeInTrack = "None", float volume = 1f)
    {
        // Already silent music ends the fade at once, so no follow-up track is started either.
        if(musicAudioSource.volume == 0)
        {
            yield break;
        }
        float startVolume = musicAudioSource.volume;
        for (float i = 0; i < duration; i+= Time.deltaTime)
        {
            // Volume drops by 1 per duration seconds whatever it started at, so a quieter start
            // goes silent sooner: start 0.5 with duration 2 reaches 0 after 1 s.
            musicAudioSource.volume = startVolume - (i / duration);
            yield return null;
        }
        // Forces exact zero after the loop, which is the value PlayMusicTrack checks to decide the
        // music has stopped.
        musicAudioSource.volume = 0f;
        if (fadeInTrack != "None")
        {
            PlayMusicTrack(fadeInTrack, duration, volume);
        }
    }

    IEnumerator FadeInMusicCoroutine(float duration, float volume)
    {
        for (float i = 0; i < duration; i+=Time.deltaTime)
        {
            // Linear ramp from 0 to volume, e.g. volume 0.8 over 2 s is 0.4 after 1 s. The
            // assignment after the loop lands exactly on volume, and a zero duration skips
            // straight to it.
            musicAudioSource.volume = (i / duration) * volume;
            yield return null;
        }
        musicAudioSource.volume = volume;
    }

    IEnumerator FadeInSFX(float duration)
    {
        float i = 0;
        while(i < duration)
        {
            // Ramps only the first loop source from 0 toward 1, regardless of any volume passed to
            // PlayLoopingSFX.
            looping.volume = i/duration;
            yield return null;
            i += Time.deltaTime;
        }
    }

    IEnumerator FadeOutSFX(float duration)
    {
        // Starts at full volume whatever the current level and ends at exact zero; the source
        // itself is not stopped.
        float i = duration;
        while(i > 0)
        {
            looping.volume = i / duration;
            yield return null;
            i -= Time.deltaTime;
        }
        looping.volume = 0;
    }

    public void StartFadeOutLoops(float duration)
    {
        StartCoroutine(FadeOutLoops(duration));
    }

    IEnumerator FadeOutLoops(float duration)
    {
        // Fades both loop sources together, each starting at full volume regardless of its current
        // level.
        float i = duration;
        while (i > 0)
        {
            looping.volume = i / duration;
            looping2.volume = i/duration;
            yield return null;
            i -= Time.deltaTime;
        }
    }

    private void AddAudioSource()
    {
        // Uses the AudioSource on this GameObject as the default, adding one if none exists.
        defaultAudioSource = gameObject.GetComponent<AudioSource>();
        if (defaultAudioSource == null)
            defaultAudioSource = gameObject.AddComponent<AudioSource>();
    }




    #region UI SFX FUNCTIONS

    /// <summary>
    /// Each dedicated UI source plays its own assigned clip directly, restarting it if it is
    /// already playing.
    /// </summary>
    public void PlayButtonPop()
    {
        buttonPop.Play();
    }

    public void PlayFailed()
    {
        failed.Play();
    }

    public void PlayGetItem()
    {
        getItem.Play();
    }

    public void PlayUseItem()
    {
        useItem.Play();
    }

    public void PlayConfirm()
    {
        confirm.Play();
    }

    public AudioSource GetDialoguePop()
    {
        // Returns the source instead of playing it, leaving clip and timing to the caller.
        return dialoguePop;
    }

    public void PlayEatSound()
    {
        eat.Play();
    }

    public void PlayDeathTone()
    {
        deathTone.Play();
    }

    #endregion
}
