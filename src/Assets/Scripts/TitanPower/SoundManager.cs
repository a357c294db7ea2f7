using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Utils;
using Assets.Scripts.Enums;
using Assets.Scripts.Controllers;

/// <summary>
/// SoundManager handles the playing of all sounds throughout the game, 
/// including background music, sound effects and music.
/// </summary>
public class SoundManager : PunSingleton<SoundManager>, Assets.Scripts.Interfaces.IPauseObject
{
    public bool IsPaused { get; set; }

    /// <summary>
    /// The game mixer
    /// </summary>
    public UnityEngine.Audio.AudioMixer m_master;
    public UnityEngine.Audio.AudioMixerSnapshot m_muteSnapshot;

    /// <summary>
    /// The sound effect clips that can be played.
    /// </summary>
    public AudioClip[] generalAudioClips;

    /// <summary>
    /// The music clips that can be played by name.
    /// </summary>
    public AudioClip[] m_matchQueueClips;

    /// <summary>
    /// Index 0 is for arenas up to TitanForest and index 1 for later ones, so later arenas need two
    /// entries.
    /// </summary>
    public AudioClip[] m_matchMusic;

    /// <summary>
    /// Used by PlayMusic for every index other than 0.
    /// </summary>
    public AudioClip[] m_matchMusicLastMinute;

    /// <summary>
    /// All audio sources that we can draw from.
    /// </summary>
    private List<Sound> m_sourcePool = new List<Sound>();

    /// <summary>
    /// Audio sources tied to music
    /// </summary>
    public AudioSource[] m_musicSources;

    /// <summary>
    /// The channel audio groups this SoundManager can use.
    /// </summary>
    public AudioMixerGroup[] m_groups;

    public AudioMixerGroup[] m_assetBundleGroups;

    [SerializeField]
    private GameObject m_androidSfx;

    //Music Fading stuffs
    private float m_fadeTime = .5f;
    /// <summary>
    /// Only one music source fades at a time. A new FadeMusic replaces the running fade.
    /// </summary>
    private bool m_fadeMusic;
    private float m_currentLerpTime;

    private float m_startVolume;
    private float m_endVolume;
    /// <summary>
    /// The scene volume of music source 0, used as the full-volume target for fades.
    /// </summary>
    private float m_originalVolume;
    private int m_fadeMusicIndex;

    protected virtual void OnEnable()
    {
        PauseController.OnMatchPaused += OnPause;

        // The SceneControl events are bound only if that instance exists when this is enabled.
        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.OnMatchEndResult += ResetAllSfx;
            SceneControl.Instance.OnSuddenDeath += OnSuddenDeath;
        }
    }

    protected virtual void OnDisable()
    {
        StopAllCoroutines();

        PauseController.OnMatchPaused -= OnPause;

        if (SceneControl.Instance != null)
        {
            SceneControl.Instance.OnMatchEndResult -= ResetAllSfx;
            SceneControl.Instance.OnSuddenDeath -= OnSuddenDeath;
        }
    }

    /// <summary>
    /// Event called when the pause system invokes the OnMatchPaused action.
    /// Pauses or unpauses the music sources and the sounds in the pool.
    /// </summary>
    /// <param name="pause">If set to <c>true</c> pause.</param>
    public void OnPause(bool pause)
    {
        foreach (AudioSource src in m_musicSources)
        {
            if (pause)
            {
                src.Pause();
            }
            else
            {
                src.UnPause();
            }
        }

        foreach (Sound source in m_sourcePool)
        {
            source.SetPaused(pause);
        }
    }

    private void Awake()
    {
        // Set here instead of relying on the base class, so Instance is valid before any Start
        // runs.
        sm_instance = this;

        // The pool is built only once per instance.
        if (m_sourcePool.Count == 0)
        {
            FillPool();
        }

        // Indexes element 0, so m_musicSources must have at least one entry.
        if (m_musicSources[0] != null)
        {
            m_originalVolume = m_musicSources[0].volume;
        }

        // The Android-only effects object is switched off on PC.
        if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC) && m_androidSfx != null)
        {
            m_androidSfx.gameObject.SetActive(false);
        }
    }

    private void Start()
    {
        SetOptionalMusicEnabled(GameControl.Instance.MusicEnabled);
    }

    // Update is called once per frame
    private void Update()
    {
        if (!m_fadeMusic || m_musicSources == null)
        {
            return;
        }

        // Time.deltaTime scales with timeScale, so a music fade freezes at timeScale 0.
        m_currentLerpTime += Time.deltaTime;
        // Mathf.Lerp clamps perc. For example, with fadeTime 0.25, after 0.1 s perc is 0.4.
        float perc = m_currentLerpTime / m_fadeTime;

        m_musicSources[m_fadeMusicIndex].volume = Mathf.Lerp(m_startVolume, m_endVolume, perc);

        if (perc >= 1)
        {
            m_fadeMusic = false;
        }
    }

    /// <summary>
    /// Mutes the all sounds and music.
    /// </summary>
    public void MuteAll()
    {
        if (m_muteSnapshot != null)
        {
            // Half-second mixer transition to the mute snapshot.
            m_muteSnapshot.TransitionTo(0.5f);
        }
    }

    /// <summary>
    /// Resets all sounds and schedules the battle music.
    /// </summary>
    public void OnReset()
    {
        // Close does not contain MatchEnd, so no end music starts.
        ResetAllSfx(EndState.Close);

        if (SceneControl.Instance.CurrentLevel != Arena.Training)
        {
            // Started and stopped by name, so a pending schedule is replaced instead of doubled.
            StopCoroutine("LatentPlayBattleMusic");
            StartCoroutine("LatentPlayBattleMusic", 5f);
        }
    }

    private IEnumerator LatentPlayBattleMusic(float wait)
    {
        yield return new CustomWaitForSeconds(wait);

        PlayBattleMusic();
    }

    /// <summary>
    /// Plays the in game battle music.
    /// </summary>
    public void PlayBattleMusic(float startTime = 0f)
    {
        m_musicSources[0].clip = SceneControl.Instance.CurrentLevel > Arena.TitanForest ? m_matchMusic[1] : m_matchMusic[0];
        // Stopped first because PlayMusic returns early while the source is playing.
        m_musicSources[0].Stop();

        // Fades from 0.25 to the original volume over 0.1 s. It is skipped if the source already
        // sits at that volume.
        FadeMusic(true, .1f, .25f, m_originalVolume);
        m_musicSources[0].time = startTime;

        PlayMusic();
    }

    private void ResetAllSfx(EndState endState)
    {
        // Also cancels pending battle music and delayed music plays.
        StopAllCoroutines();
        StopAllSounds();

        // When the match clock reads 210, sounds stop but music keeps playing and no end music
        // starts.
        if (Mathf.Approximately(TimeManager.Instance.CurrentMatchTime, 210f))
        {
            return;
        }

        StopAllMusic();

        // Only endings flagged MatchEnd get end music.
        if (!endState.ContainsFlag(EndState.MatchEnd))
        {
            return;
        }

        const string musicEnd = "music_match_end";
        string path = musicEnd;

        // The _eastern name must exist in m_matchQueueClips.
        if (SceneControl.Instance.CurrentLevel.ContainsFlag(Arena.EasternRealms))
        {
            path += "_eastern";
        }

        // Null only when the name is empty or no free local Sound is left. A clip name that is not
        // found still returns the Sound.
        LevelLoader.Instance.LoadSound = PlayMusic(path, .85f)?.Source;
    }

    private void OnSuddenDeath()
    {
        // Source 0 moves from 0.15 to 0.25 over 1 s. Source 1 then restarts from the beginning
        // with last-minute music.
        FadeMusic(true, 1f, .15f, .25f);
        StopMusic(1);
        PlayMusic(1);
        SetOptionalMusicEnabled(GameControl.Instance.MusicEnabled);
    }

    /// <summary>
    /// Sets the music switch depending on optional music settings.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> the music should be the optional music.</param>
    public virtual void SetOptionalMusicEnabled(bool enable)
    {
        if (m_master == null) return;
        // Mixer values in dB: 0 is full and -80 is effectively silent. The two channels are always
        // opposite.
        m_master.SetFloat("Music-Optional-Volume", enable ? 0 : -80);
        m_master.SetFloat("Music-Counter-Volume", enable ? -80 : 0);
    }

    public void SetMusicEquilizerFrequency(float value)
    {
        // Clamped to the range 0.05 to 3.
        m_master.SetFloat("Music-EQ", Mathf.Clamp(value, .05f, 3));
    }

    public void SetEquilizerFrequency(float value)
    {
        m_master.SetFloat("Frequency-EQ", Mathf.Clamp(value, .05f, 3));
    }

    public float GetEqualizerFrequency()
    {
        float value = 0f;
        m_master.GetFloat("Frequency-EQ", out value);

        return value;
    }

    public bool IsMusicPlaying(int index = 0)
    {
        // index must be within the array. Only a null array is guarded.
        return m_musicSources != null && m_musicSources[index] != null && m_musicSources[index].isPlaying;
    }

    public void FadeMusic(bool fadeIn, float fadeTime, int sourceIndex = 0)
    {
        // A fade-in goes from 0 to the original volume and a fade-out from the original volume to
        // 0.
        FadeMusic(fadeIn, fadeTime, fadeIn ? 0f : m_originalVolume, fadeIn ? m_originalVolume : 0f, sourceIndex);
    }

    public void FadeMusic(bool fadeIn, float fadeTime, float startVolume, float endVolume, int sourceIndex = 0)
    {
        // Written before the check, so even an ignored request changes the target of a fade
        // already running.
        m_endVolume = endVolume;
        // Exact comparison: a source already at the target volume skips this request.
        if (m_musicSources[sourceIndex].volume == m_endVolume)
        {
            return;
        }

        m_fadeMusicIndex = sourceIndex;

        m_startVolume = startVolume;
        m_fadeTime = fadeTime;
        m_currentLerpTime = 0f;

        m_fadeMusic = true;
    }

    /// <summary>
    /// Plays the music with the specified clipName.
    /// </summary>
    /// <param name="clipName">Music to play.</param>
    /// <param name="volume">Preferably a value from 0 to 1.</param>
    public Sound PlayMusic(string clipName, float volume)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return null;
        }

        // Music always draws from the local part of the pool.
        Sound sound = Drop(true);
        if (sound == null)
        {
            return null;
        }

        PlayMusicClip(clipName, volume, sound);

        return sound;
    }

    /// <summary>
    /// Plays the music.
    /// </summary>
    /// <param name="delay">Delay in seconds.</param>
    public void PlayMusic(float delay, int index = 0)
    {
        StartCoroutine(LatentPlayMusic(index, delay));
    }
    private IEnumerator LatentPlayMusic(int index, float wait)
    {
        yield return new CustomWaitForSeconds(wait);
        PlayMusic(index);
    }

    public void PlayMusic(int index = 0)
    {
        if (m_musicSources == null || m_musicSources.Length == 0)
        {
            return;
        }

        // Index 0 plays match music. Any other index plays the last-minute list.
        AudioClip[] music = index == 0 ? m_matchMusic : m_matchMusicLastMinute;
        if (music == null || music.Length == 0)
        {
            return;
        }

        if (m_musicSources[index].isPlaying)
        {
            //Already playing.
            return;
        }

        // Past TitanForest this needs a second clip in the chosen list.
        m_musicSources[index].clip = SceneControl.Instance.CurrentLevel > Arena.TitanForest ? music[1] : music[0];
        // Loaded explicitly because StopAllMusic unloads the clip data.
        m_musicSources[index].clip.LoadAudioData();
        m_musicSources[index].Play();
    }

    /// <summary>
    /// Stops all sounds.
    /// </summary>
    public void StopAllSounds()
    {
        // Stops only local pool sounds playing queue clips. Networked and general clips keep
        // playing.
        if (m_matchQueueClips == null || m_matchQueueClips.Length == 0)
        {
            return;
        }

        for (int i = 0; i < m_matchQueueClips.Length; ++i)
        {
            StopLocalSound(m_matchQueueClips[i].name);
        }
    }
    /// <summary>
    /// Stops all music.
    /// </summary>
    public void StopAllMusic()
    {
        if (m_musicSources == null || m_musicSources.Length == 0)
        {
            return;
        }

        for (int i = 0; i < m_musicSources.Length; ++i)
        {
            // Every music source must have a clip assigned, or this line fails.
            m_musicSources[i].clip.UnloadAudioData();
            m_musicSources[i].Stop();
        }
    }

    /// <summary>
    /// Stops the music.
    /// </summary>
    public void StopMusic(int index = 0)
    {
        if (m_musicSources == null || m_musicSources.Length == 0)
        {
            return;
        }

        if (m_musicSources[index].isPlaying)
        {
            m_musicSources[index].Stop();
        }
    }

    /// <summary>
    /// Fills the pool with Sound objects.
    /// Must be executed when Awake() method runs.
    /// </summary>
    private void FillPool()
    {
        // Includes inactive children, since idle pooled sounds are inactive. The manager's own
        // object is excluded.
        Sound[] sounds = GetComponentsInChildren<Sound>(true);
        foreach (Sound child in sounds)
        {
            if (!m_sourcePool.Contains(child) && child.gameObject != gameObject)
            {
                m_sourcePool.Add(child);
            }
        }
    }

    /// <summary>
    /// Drop an Sound from the pool
    /// </summary>
    protected Sound Drop(bool local)
    {
        return Drop(local, string.Empty);
    }

    protected Sound Drop(bool local, string uniqueName)
    {
        // Offline there are no networked sounds, so every request uses the local pool.
        if (!NetworkUtils.ConnectedToGame)
        {
            local = true;
        }

        foreach (Sound child in m_sourcePool)
        {
            // If an active Sound with uniqueName is reached before a free one, the search returns
            // null. This limits that name to one instance.
            if (!string.IsNullOrEmpty(uniqueName) && child.name == uniqueName && child.gameObject.activeSelf)
            {
                break;
            }

            // A free entry is inactive and of the requested kind. Pool order decides which one is
            // used.
            if (!child.gameObject.activeSelf && child.m_local == local)
            {
                return child;
            }
        }

        return null;
    }

    protected bool GetMusicClip(out AudioClip clip, string clipName)
    {
        clip = null;
        // The first match by name wins.
        foreach (AudioClip ac in m_matchQueueClips)
        {
            if (clipName == ac.name)
            {
                clip = ac;
                break;
            }
        }

        return clip != null;
    }

    protected bool GetAudioClip(out int clipIndex, string clipName)
    {
        clipIndex = -1;
        for (int i = 0; i < generalAudioClips.Length; ++i)
        {
            if (generalAudioClips[i] == null)
            {
                continue;
            }

            if (generalAudioClips[i].name == clipName)
            {
                // This index refers to the position in generalAudioClips, and the Sound receives
                // it instead of the clip.
                clipIndex = i;
                break;
            }
        }

        return clipIndex >= 0;
    }

    protected bool GetAudioClip(out AudioClip clip, string clipName)
    {
        clip = null;
        foreach (AudioClip ac in generalAudioClips)
        {
            if (clipName == ac.name)
            {
                clip = ac;
                break;
            }
        }

        return clip != null;
    }

    /// <summary>
    /// Play the sound clip with the specified name.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="volume">Volume goes from 0 to 1</param>
    /// <param name="sound">Sound to play from.</param>
    private void PlayMusicClip(string clipName, float volume, 
                               Sound sound)
    {
        if (sound == null)
        {
            return;
        }

        AudioClip music = null;
        if (!GetMusicClip(out music, clipName))
        {            
            return;
        }

        // Music is flat 2D and does not loop.
        sound.transform.position = Vector3.zero;
        sound.Source.spatialBlend = 0;
        sound.Source.volume = volume;
        sound.Source.clip = music;
        sound.Source.loop = false;

        // Active marks this Sound as busy. Drop skips it until it is deactivated.
        sound.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stops the pooled sounds that play the given clip.
    /// </summary>
    /// <param name="clipname">Sound clip name.</param>
    [PunRPC]
    void PunStopSfx(string clipname, bool local)
    {
        if (m_sourcePool == null || m_sourcePool.Count == 0)
        {
            return;
        }

        for (int i = 0; i < m_sourcePool.Count; ++i)
        {
            Sound source = m_sourcePool[i];
            // Only Sounds of the requested kind, local or networked, are stopped.
            if (source.m_local != local || source.Source == null || source.Source.clip == null)
            {
                continue;
            }

            if (source.Source.clip.name == clipname)
            {
                // Deactivating returns the Sound to the pool.
                source.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Plays the sound clip with the specified name.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="volume">Volume goes from 0 to 1</param>
    /// <param name="spatialBlend">3DStereo Sound.</param>
    /// <param name="point">Spawn position.</param>
    protected void PlaySoundClip(string clipName, float volume, float spatialBlend,
                                 Vector3 point, bool local, int groupIndex)
    {
        // Callers pass spatialBlend 0 for 2D and 1 for fully 3D at point.
        Sound sound = Drop(local);
        if (sound == null)
        {
            return;
        }

        int index = -1;
        if (!GetAudioClip(out index, clipName))
        {            
            return;
        }

        sound.SetActive(index, point, volume, spatialBlend, groupIndex);
    }

    /// <summary>
    /// Stops the sound.
    /// </summary>
    /// <param name="clip">Clip name.</param>
    public void StopSound(string clipName)
    {
        if (NetworkUtils.ConnectedToGame)
        {
            // AllBuffered means players who join later also run this stop.
            photonView.RPC("PunStopSfx", PhotonTargets.AllBuffered, clipName, false);
        }
        else
        {
            PunStopSfx(clipName, true);
        }
    }

    /// <summary>
    /// Stops the local sound.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    public void StopLocalSound(string clipName)
    {
        PunStopSfx(clipName, true);
    }

    /// <summary>
    /// Plays a local sound clip.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    public void PlayLocalSound(string clipName)
    {
        PlayLocalSound(clipName, 1, 0);
    }

    /// <summary>
    /// Plays the local sound clip.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="volume">Plays a local sound volume.</param>
    public void PlayLocalSound(string clipName, float volume)
    {
        PlayLocalSound(clipName, volume, 0);
    }

    /// <summary>
    /// Plays the local sound clip.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="volume">Plays a local sound volume.</param>
    public void PlayLocalSound(string clipName, float volume, int groupIndex)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        // Exits early when no local Sound is free. PlaySoundClip then draws its own.
        Sound sound = Drop(true);
        if (sound == null)
        {
            return;
        }

        PlaySoundClip(clipName, volume, 0, Vector3.zero, true, groupIndex);
    }

    /// <summary>
    /// Plays the local sound clip at point.
    /// </summary>
    /// <param name="clipName">Local sound clip name.</param>
    /// <param name="point">Spawn Position.</param>
    public void PlayLocalSoundAtPoint(string clipName, float volume, Vector3 point)
    {
        PlayLocalSoundAtPoint(clipName, volume, point, 0);
    }

    /// <summary>
    /// Plays the local sound clip at point.
    /// </summary>
    /// <param name="clipName">Local sound clip name.</param>
    /// <param name="point">Spawn Position.</param>
    public void PlayLocalSoundAtPoint(string clipName, float volume, Vector3 point, int groupIndex)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        Sound sound = Drop(true);
        if (sound == null)
        {
            return;
        }

        PlaySoundClip(clipName, volume, 1, point, true, groupIndex);
    }

    /// <summary>
    /// Plays a sound clip.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    public void PlaySound(string clipName)
    {
        PlaySound(clipName, 1, 0);
    }

    /// <summary>
    /// Plays the sound.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="volume">Play a sound volume.</param>
    public void PlaySound(string clipName, float volume, int groupIndex)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        // Requests a networked Sound. Offline, Drop substitutes a local one.
        Sound sound = Drop(false);
        if (sound == null)
        {
            return;
        }

        PlaySoundClip(clipName, volume, 0, Vector3.zero, false, groupIndex);
    }

    /// <summary>
    /// Plays the sound at point.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="point">Spawn point.</param>
    public void PlaySoundAtPoint(string clipName, Vector3 point)
    {
        PlaySoundAtPoint(clipName, 1, point);
    }

    /// <summary>
    /// Plays the sound at point.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="point">Spawn point.</param>
    public void PlaySoundAtPoint(string clipName, float volume, Vector3 point)
    {
        PlaySoundAtPoint(clipName, volume, point, 0);
    }

    /// <summary>
    /// Plays the sound at point.
    /// </summary>
    /// <param name="clipName">Clip name.</param>
    /// <param name="point">Spawn point.</param>
    public void PlaySoundAtPoint(string clipName, float volume, Vector3 point, int groupIndex)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            return;
        }

        Sound sound = Drop(false);
        if (sound == null)
        {
            return;
        }

        PlaySoundClip(clipName, volume, 1, point, false, groupIndex);
    }
}
