/*
 * Plays an AudioSource at the volume AudioManager reports for its audioType. Playback starts on
 * enable when playOnAwake is set, or when an animation sets play to true.
 */
using UnityEngine;

public class GameAudioSource : MonoBehaviour {
	[Tooltip("Make sure 'Play On Awake' is turned off in the Audio Source component.  Use this one instead if the feature is required.")]
	public bool playOnAwake = false;
	[Tooltip("Use this to trigger audio to play from an animation")]
	public bool play = false;

	public AudioSource audioSource;
	public AudioManager.AudioType audioType;
	bool havePlayedAudio = false;

	void OnEnable()
	{
		if (playOnAwake) {
			Play ();
		}
	}

	public void Play() {
		if (audioSource == null) {
			return;
		}
		audioSource.volume = AudioManager.GetVolume (audioType);
		audioSource.Play();
	}

	/// <summary>
	/// Each rising edge of play triggers one playback. Holding play true plays the clip once, and
	/// play must be seen false for a frame before the next trigger.
	/// </summary>
	void Update() {
		if (play && !havePlayedAudio) {
			play = false;
			havePlayedAudio = true;
			Play ();
		} else if (!play && havePlayedAudio) {
			havePlayedAudio = false;
		}
	}
}
