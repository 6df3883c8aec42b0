/*
 * Plays UI sound effects, battle effects and background music through Unity. Volume and mute state
 * live in static fields, so every static play call and every manager instance sees the same
 * settings. On Awake an instance collects the AudioSources under its two container objects, and
 * MuteUI and MuteMusic set the shared flag and mute those sources. One-shot clips go through
 * PlayAudioSource at the listener's position, with a volume from GetVolume. Music is a single
 * current AudioSource that PlayMusic swaps and StopMusic clears.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    public enum AudioType {
        None,
        SFX,
        Music,
        BattleSFX
    };

#region Audio Sources
    
    [Header("AudioSource Containers")]
    public GameObject audioContainer;
    public GameObject musicContainer;
    
    /// <summary>
    /// These per-instance lists are filled by SetupAudioSources, and they are the sources the mute
    /// methods act on.
    /// </summary>
    List<AudioSource> audioSources = new List<AudioSource>();
    List<AudioSource> musicSources = new List<AudioSource>();
    
    public static string listenerName = "UI Camera";
    public static AudioListener listener = null;
    /// <summary>
    /// Update does nothing while this list is empty; ClearFinishedPlayers removes and destroys
    /// entries that have stopped playing.
    /// </summary>
    private static List<AudioSource> playingSources = new List<AudioSource>();
    /// <summary>
    /// Clip cache keyed by asset path and shared by all instances; it keeps entries until
    /// ClearBattleClips empties it.
    /// </summary>
    public static Dictionary<string, AudioClip> battleClips = new Dictionary<string, AudioClip>();
    public static float ChestLandSoundDelaySeconds = 0.7f;

    private static AudioSource currentMusic = null;
    
    static bool mutedUI = false;
    static bool mutedMusic = false;
    static float mutedVolume = 0.0f;
    static float unMutedVolume = 1.0f;
    static float musicVolume = 1.0f;
    /// <summary>
    /// Battle effects play quieter than UI effects, at 0.4 against 1.0, unless the UI mute flag
    /// drops them to 0.
    /// </summary>
    static float battleVolume = 0.4f;
    static float clearCheckTime = 0.0f;
    static float clearCheckTimeDelaySeconds = 0.1f;
    void Awake() {
        SetupAudioSources();
    }

    void Update() {
        if (playingSources.Count <= 0) return;

        // The countdown limits the scan to about once per 0.1 seconds, which is roughly every
        // sixth frame at 60 fps.
        clearCheckTime -= Time.deltaTime;
        if ( clearCheckTime <= 0.0f ) {
            ClearFinishedPlayers();
            clearCheckTime = clearCheckTimeDelaySeconds;
        }
    }
    
    void ClearFinishedPlayers() {
        // Stopped sources are gathered first and removed in a second pass, because removing from a
        // List inside its own foreach throws.
        List<AudioSource> removeSources = new List<AudioSource>();
        foreach (var playingSource in playingSources) {
            if (! playingSource.isPlaying) {
                removeSources.Add(playingSource);
            }
        }

        foreach (var removeSource in removeSources) {
            playingSources.Remove(removeSource);
            Pooler.Destroy(removeSource.gameObject);
        }
    }

    public void SetupAudioSources() {
        if (audioContainer != null) {
            // By default GetComponentsInChildren skips inactive children, so their sources are
            // never added.
            AudioSource[] components = audioContainer.GetComponentsInChildren<AudioSource>();
            foreach (AudioSource source in components) {
                audioSources.Add(source);
            }
        }

        if (musicContainer != null) { 
            AudioSource[] components = musicContainer.GetComponentsInChildren<AudioSource>();
            foreach (AudioSource source in components) {
                musicSources.Add(source);
            }
        }
    }
    
    public void MuteUI(bool shouldMute) {
        // The flag is static and changes every later GetVolume result, but the loop mutes only
        // this instance's collected sources.
        mutedUI = shouldMute;
        
        foreach(AudioSource source in audioSources) {
            source.mute = shouldMute;
        }
    }
    public void MuteMusic(bool shouldMute) {
        mutedMusic = shouldMute;

        foreach (AudioSource source in musicSources) {
            source.mute = shouldMute;
        }
    }
#endregion
#region Audio API
    public static void ClearBattleClips() {
        battleClips.Clear();
    }
    public static AudioClip GetBattleClip(string path) {
        if (! battleClips.ContainsKey(path)) {
            AudioClip newClip = AssetsManager.GetAudioClip(path);
            if (newClip != null) {
                battleClips[path] = newClip;
            }
            else {
                return null;
            }
        }
        return battleClips[path];
    }

    static void PlayAudioSource(AudioClip clip, AudioManager.AudioType audioType) {
        if (clip == null) return;
        GetListener();
        float volume = GetVolume(audioType);
        // Unity's PlayClipAtPoint spawns a temporary source that removes itself when the clip
        // ends, so nothing here keeps or stops it.
        AudioSource.PlayClipAtPoint(clip, listener.transform.position, volume);
    }

    public static void PlayBattleClip(AudioClip clip) {
        if ( clip == null ) return;
        PlayAudioSource(clip, AudioManager.AudioType.BattleSFX);
    }

    public static void PlayClip(AudioClip clip) {
        if ( clip == null ) return;
        PlayAudioSource(clip, AudioManager.AudioType.SFX);
    }

    static void GetListener() {
        // The name lookup runs only while no listener is cached, or after the cached one is
        // destroyed and compares equal to null.
        if (listener == null) {
            GameObject listenerObject = GameObject.Find(listenerName);
            listener = listenerObject.GetComponent<AudioListener>();
        }
    }

    // MUSIC
    public static void PlayMusic(AudioSource newMusic) {
        if ( newMusic == null ) return;

        if (currentMusic != null) {
            // Passing the source that is already current returns early, so that music keeps
            // playing without restarting.
            if (currentMusic == newMusic) {
                return;
            }
            StopMusic(currentMusic);
        }

        currentMusic = newMusic;
        // The volume is read once when the music starts; MuteMusic later silences it through
        // source.mute, not through this value.
        currentMusic.volume = GetVolume(AudioManager.AudioType.Music);
        currentMusic.Play();
    }

    public static void StopMusic(AudioSource newMusic) {
        if ( newMusic == null ) return;

        // Only the current source is stopped; a call for any other source leaves it untouched.
        if (currentMusic != newMusic) {
            return; // the music isn't playing? anyway..
        }

        newMusic.Stop();
        currentMusic = null;
    }

    public static void StopCurrentMusic() {
        StopMusic(currentMusic);
    }

    public bool MutedUI() {
        return mutedUI;
    }

    public bool MutedMusic() {
        return mutedMusic;
    }

    static float GetVolume() {
        return GetVolume(AudioManager.AudioType.SFX);
    }

    public static float GetVolume(AudioManager.AudioType audioType) {
        float volume = 0.0f;
        switch ( audioType ) {
            case AudioManager.AudioType.SFX:
                // For example, with mutedUI false an SFX clip plays at 1.0, and with it true at
                // 0.0.
                volume = ( mutedUI ) ? mutedVolume : unMutedVolume;
                break;
            case AudioManager.AudioType.BattleSFX:
                volume = ( mutedUI ) ? mutedVolume : battleVolume;
                break;
            case AudioManager.AudioType.Music:
                volume = ( mutedMusic ) ? mutedVolume : musicVolume;
                break;
            // None and any unlisted value follow the same rule as SFX.
            case AudioManager.AudioType.None:
            default:
                volume = (mutedUI) ? mutedVolume : unMutedVolume;
                break;
        }

        return volume;
    }
#endregion
}
