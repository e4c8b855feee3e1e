using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the music loop and the sound effects by name, honouring the music and sfx settings
/// SettingsHandler keeps (prefs "Music" and "Sfx", 1 on, 0 off; on when unset). The clips are
/// blank placeholders made on first use, named after the sound. Singleton kept across scenes;
/// duplicates remove themselves in Awake.
/// Its two AudioSources, musicSound and sfxSound, are made on this object.
/// </summary>
public class SoundManager : MonoBehaviour {

	public static SoundManager manager;

	public AudioSource musicSound;
	AudioSource sfxSound;

	readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

	void Awake() {
		if (manager != null && manager != this) {
			Destroy(this);
			return;
		}
		manager = this;
		DontDestroyOnLoad(gameObject);
		musicSound = gameObject.AddComponent<AudioSource>();
		sfxSound = gameObject.AddComponent<AudioSource>();
		musicSound.loop = true;
	}

	static bool settingOn(string key, bool toggle) {
		// Before prefs exist SettingsHandler's flag is all there is.
		return Utils.prefs != null ? Utils.prefs.get<int>(key, 1) == 1 : toggle;
	}

	static bool musicOn() {
		return settingOn("Music", SettingsHandler.musicToggle);
	}

	static bool sfxOn() {
		return settingOn("Sfx", SettingsHandler.sfxToggle);
	}

	AudioClip clipNamed(string name) {
		AudioClip clip;
		if (!clips.TryGetValue(name, out clip)) {
			clip = AudioClip.Create(name, 1, 1, 44100, false);
			clips[name] = clip;
		}
		return clip;
	}

	public void playSfx(string name) {
		if (!sfxOn()) return;
		sfxSound.PlayOneShot(clipNamed(name));
	}

	public void playButtonClickSfx() {
		playSfx("ButtonClick");
	}

	/// <summary>
	/// Starts the named loop unless music is off; the same loop already playing carries on.
	/// </summary>
	public void playMusic(string name) {
		if (!musicOn()) return;
		AudioClip clip = clipNamed(name);
		if (musicSound.isPlaying && musicSound.clip == clip) return;
		musicSound.clip = clip;
		musicSound.Play();
	}

	/// <summary>
	/// Stops the music for a while (an ad showing) with false; true brings the last loop back
	/// when music is on.
	/// </summary>
	public void MusicTemp(bool on) {
		if (!on) {
			musicSound.Stop();
		}
		else if (musicOn() && musicSound.clip != null && !musicSound.isPlaying) {
			musicSound.Play();
		}
	}
}
