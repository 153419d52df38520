/*
 * Plays the game's music and sound effects from one object. Two looping AudioSources carry the
 * menu theme and a per-world level theme. Effects come from pools of prebuilt sources keyed by
 * clip name. Awake finds the listener, registers music and sound toggle callbacks with
 * LocalSettings and builds the pools, so every Play call depends on Awake having run. Turning
 * music on or off only changes theme volumes, while turning sound off silences every non-theme
 * source in the scene until sound is turned back on. An effect request reuses the first idle
 * source for its clip, or adds a new one when all are busy, and returns that source or null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : Singleton<SoundManager> {

	/// <summary>
	/// Both sources are added to this GameObject when first needed and then reused for every later
	/// play. Awake always creates audioTheme, while audioLevelTheme comes from PlayLevelTheme or
	/// OnMusicToggled, whichever runs first.
	/// </summary>
	AudioSource audioTheme, audioLevelTheme;
	public static readonly float MAX_DISTANCE = 90f;	// Radius of planet

	public AudioListener audioListener { get; private set; }

	/// <summary>
	/// Any pending fade-out is cancelled first, so its final Stop can't silence the theme that this
	/// call restarts. The setup itself is handed to ExecuteAfter with a 0.05 delay argument.
	/// </summary>
	public void PlayMenuTheme () {
		if (coroutine_stopAudioWithFade != null)
			StopCoroutine (coroutine_stopAudioWithFade);

		this.ExecuteAfter (0.05f, () => {
			if (audioTheme == null) {
				audioTheme = this.Attach3DAudioSource (gameObject, Sounds.ABDUCTOR_main_theme);
				audioTheme.loop = true;
			}
			// A spatialBlend of 0 makes the source fully 2D, so its loudness doesn't depend on
			// where the listener is.
			audioTheme.spatialBlend = 0f;
			audioTheme.volume = Singleton<LocalSettings>.instance.musicOn ? 1 : 0;
			audioTheme.priority = 256;
			audioTheme.Play ();
		});


	}

	/// <summary>
	/// With fadeOut, an earlier fade is cancelled and a new one is started only when music is on.
	/// Without fadeOut the theme stops at once.
	/// </summary>
	public void StopMenuTheme (bool fadeOut = false) {
		if (fadeOut) {			
			if (coroutine_stopAudioWithFade != null) 
				StopCoroutine (coroutine_stopAudioWithFade);

			if (Singleton<LocalSettings>.instance.musicOn)
				coroutine_stopAudioWithFade = StartCoroutine (StopAudioThemeWithFadeCo ());
		} else {
			audioTheme.Stop ();
		}
	}

	Coroutine coroutine_stopAudioWithFade;

	/// <summary>
	/// Starts VolumeFade, then waits one second before calling Stop, so the source ends up stopped
	/// rather than just quiet.
	/// </summary>
	IEnumerator StopAudioThemeWithFadeCo () {
		audioTheme.VolumeFade (1f, 0f, 1f);

		yield return new WaitForSeconds (1f);

		audioTheme.Stop ();
	}

	/// <summary>
	/// One source serves every world. A theme that is already playing is stopped, then the clip is
	/// swapped and restarted, so calling this again with another world replaces the music instead
	/// of layering it.
	/// </summary>
	public void PlayLevelTheme (int world) {
		this.ExecuteAfter (0.05f, () => {
			if (audioLevelTheme == null) {
				audioLevelTheme = this.Attach3DAudioSource (gameObject, GetCorrectLevelThemeClip (world));
				audioLevelTheme.loop = true;
			} 
			
			if (audioLevelTheme.isPlaying) {
				audioLevelTheme.Stop ();
			}
			
			audioLevelTheme.clip = GetCorrectLevelThemeClip (world);
			audioLevelTheme.spatialBlend = 0f;
			audioLevelTheme.volume = Singleton<LocalSettings>.instance.musicOn ? 0.35f : 0f;
			audioLevelTheme.priority = 256;
			audioLevelTheme.Play ();
		});

	}

	/// <summary>
	/// Maps world 0 to grey, 1 to green, 2 to red and 3 to moon, so PlayLevelTheme(2) plays the red
	/// theme. Any other value fails the assertion and falls back to the grey theme. Where
	/// assertions are compiled out, only the fallback happens.
	/// </summary>
	private AudioClip GetCorrectLevelThemeClip (int world) {
		if (world == 0)
			return Sounds.ABDUCTOR_grey_theme;
		if (world == 1)
			return Sounds.ABDUCTOR_green_theme;
		if (world == 2)
			return Sounds.ABDUCTOR_red_theme;
		if (world == 3)
			return Sounds.ABDUCTOR_moon_theme;

		UnityEngine.Assertions.Assert.IsTrue (false, "Problem in SoundManager.GetCorrectLevelThemeClip() - shouldn't get here");
		return Sounds.ABDUCTOR_grey_theme;
	}

	/// <summary>
	/// These three level theme controls do nothing until PlayLevelTheme or a music toggle has
	/// created the level source.
	/// </summary>
	public void PauseLevelTheme () {
		if (audioLevelTheme != null) {
			audioLevelTheme.Pause ();
		}
	}

	public void ResumeLevelTheme () {
		if (audioLevelTheme != null) {
			audioLevelTheme.Play ();
		}
	}

	public void StopLevelTheme () {
		if (audioLevelTheme != null) {
			audioLevelTheme.Stop ();
		}
	}
	
	/// <summary>
	/// Expects a child named AudioListener that carries an AudioListener component. The toggle
	/// callbacks are registered before the pool exists, and the menu theme source starts here at
	/// volume 0.35 when music is on.
	/// </summary>
	void Awake () {
			audioListener = transform.FindChild ("AudioListener").GetComponent<AudioListener> ();

			Singleton<LocalSettings>.instance.AssignMusicToggleAction (OnMusicToggled);
			Singleton<LocalSettings>.instance.AssignSoundToggleAction (OnSoundToggled);
			
			if (audioTheme == null) {
				audioTheme = this.Attach3DAudioSource (gameObject, Sounds.ABDUCTOR_main_theme);
				audioTheme.loop = true;
			}
			audioTheme.volume = Singleton<LocalSettings>.instance.musicOn ? 0.35f : 0f;


		// Until this runs the pool has no keys, so Play2D and Play3D return null for every clip.
		CreatePool ();
	}

	/// <summary>
	/// Volume is changed instead of stopping playback, so a playing theme keeps its position and is
	/// heard again when music is switched back on. A level source created here starts with the red
	/// theme clip until PlayLevelTheme swaps it.
	/// </summary>
	private void OnMusicToggled () {
		if (audioTheme == null) {
			audioTheme = this.Attach3DAudioSource (gameObject, Sounds.ABDUCTOR_main_theme);
			audioTheme.loop = true;
		}

		audioTheme.volume = Singleton<LocalSettings>.instance.musicOn ? 1 : 0;

		if (audioLevelTheme == null) {
			audioLevelTheme = this.Attach3DAudioSource (gameObject, Sounds.ABDUCTOR_red_theme);
			audioLevelTheme.loop = true;
		}
		audioLevelTheme.volume = Singleton<LocalSettings>.instance.musicOn ? 0.35f : 0f;
	}

	/// <summary>
	/// Volumes saved when sound is switched off, keyed by source, so switching sound on restores
	/// each source to its own level.
	/// </summary>
	Dictionary<AudioSource, float> audioSourceVolumes = new Dictionary<AudioSource, float> ();

	private void OnSoundToggled () {
		// Scans every AudioSource in the scene, not only pooled ones. Sources whose clip is one of
		// the five listed theme clips are skipped, so music keeps playing.
		if (!Singleton<LocalSettings>.instance.soundOn) {
			var privateSources = FindObjectsOfType<AudioSource> ();
			for (int i = 0; i < privateSources.Length; i++) {
				if (privateSources [i].clip != Sounds.ABDUCTOR_main_theme &&
				    privateSources [i].clip != Sounds.ABDUCTOR_moon_theme &&
				    privateSources [i].clip != Sounds.ABDUCTOR_red_theme &&
				    privateSources [i].clip != Sounds.ABDUCTOR_green_theme &&
				    privateSources [i].clip != Sounds.ABDUCTOR_grey_theme) {
					audioSourceVolumes [privateSources [i]] = privateSources [i].volume;
					privateSources [i].volume = 0f;
				}
			}
		} else {
			// Sources destroyed since muting compare equal to null under Unity's equality and are
			// skipped. The map is then cleared so the next mute starts fresh.
			foreach (AudioSource source in audioSourceVolumes.Keys) {
				if (source != null)
					source.volume = audioSourceVolumes [source];
			}
			audioSourceVolumes.Clear ();
		}		
	}

	/// <summary>
	/// Only activeClips is emptied; the pools and saved volumes stay as they are.
	/// </summary>
	public void ClearDictionary () {
		activeClips.Clear ();
	}

	/// <summary>
	/// Returns null when sound is off, when clip is null, or when the clip's name was never pooled,
	/// so callers must check the result.
	/// </summary>
	public AudioSource Play2D (AudioClip clip, float volume = 1) {
		if (Singleton<LocalSettings>.instance.soundOn && clip != null) {
			if (pool.ContainsKey (clip.name)) {
				return Play2DClipFromPool (clip.name, volume);
			}
		}
		return null;
	}

	/// <summary>
	/// Same contract as Play2D, except the pooled source is moved to position before it plays.
	/// </summary>
	public AudioSource Play3D (AudioClip clip, Vector3 position, float volume = 1) {
		if (Singleton<LocalSettings>.instance.soundOn && clip != null) {
			if (pool.ContainsKey (clip.name)) {
				return Play3DClipFromPool (clip.name, position, volume);
			}
		}
		return null;
	}

	// Must use return value to set a PARENT for the source if you need it unmovable, since the audio source is turned off
	public AudioSource Play2DLoop (AudioClip clip, float volume = 1) {
		// A looping source keeps reporting isPlaying, so the pool lookup passes over it until the
		// caller stops it.
		if (Singleton<LocalSettings>.instance.soundOn) {
			if (pool.ContainsKey (clip.name)) {
				return Play2DClipFromPool (clip.name, volume: volume, loop: true);
			}
		}
		return null;
	}

	// Must use return value to set a PARENT for the source if you need it unmovable, since the audio source is turned off
	public AudioSource Play3DLoop (AudioClip clip, Vector3 position, float volume = 1) {
		if (Singleton<LocalSettings>.instance.soundOn) {
			if (pool.ContainsKey (clip.name)) {
				return Play3DClipFromPool (clip.name, position, volume: volume, loop: true);
			}
		}
		return null;
	}

	/// <summary>
	/// The pitch is set after the source has started, using Random.Range's float form: minPitch 0.9
	/// and maxPitch 1.1 give a pitch within that span.
	/// </summary>
	public AudioSource Play3DRandomPitch(AudioClip clip, Vector3 position, float minPitch, float maxPitch, float volume = 1) {
		var source = Play3D (clip, position, volume);

		if (source != null)
			source.pitch = Random.Range (minPitch, maxPitch);

		return source;
	}

	public AudioSource Play2DRandomPitch(AudioClip clip, float minPitch, float maxPitch, float volume = 1) {
		var source = Play2D (clip, volume);

		if (source != null)
			source.pitch = Random.Range (minPitch, maxPitch);

		return source;
	}

	public void SetAudioSourceParent (AudioSource source) {
		source.transform.SetParent (transform);
	}

	#region COMPLEX SOUND POOLING (for sounds with multiple instances - e.g. UI click sounds, human voices)

	/// <summary>
	/// Maps each clip name to every source made for it. List order decides which idle source is
	/// reused first, and lists only grow.
	/// </summary>
	Dictionary <string, List<AudioSource>> pool = new Dictionary<string, List<AudioSource>> ();
	Dictionary <string, AudioSource> activeClips = new Dictionary<string, AudioSource> ();
	Dictionary <string, AudioSource> active3DClips = new Dictionary<string, AudioSource> ();

	/// <summary>
	/// Instance counts are how many sources are built up front. Every clip passed must be non-null
	/// and have a name no other pooled clip shares, because Dictionary.Add throws on a repeated
	/// key.
	/// </summary>
	void CreatePool () {
		// 2D SOURCES
		Create2DPoolSource (Sounds.ABDUCTOR_capture, 3);
		
		Create2DPoolSource (Sounds.ABDUCTOR_shield_low, 10);
		Create2DPoolSource (Sounds.ABDUCTOR_shield_depleted, 1);

		Create2DPoolSource (Sounds.ABDUCTOR_UFO_hover, 1);

		Create2DPoolSource (Sounds.ABDUCTOR_beam_on, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_beam_loop, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_beam_off, 1);

		Create2DPoolSource (Sounds.ABDUCTOR_UFO_hit_shield, 5);
		Create2DPoolSource (Sounds.ABDUCTOR_UFO_hit_metal, 5);

		Create2DPoolSource (Sounds.ABDUCTOR_powerup_energy, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_powerup_HP, 1);

		Create2DPoolSource (Sounds.ABDUCTOR_star1, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_star2, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_star3, 1);
		Create2DPoolSource (Sounds.ABDUCTOR_star_meter, 1);

		Create2DPoolSource (Sounds.ABDUCTOR_UI_click, 1);

		// 2D UI SOUNDS
		Create2DPoolSource (Sounds.ABDUCTOR_human_fall, 5);
		Create2DPoolSource (Sounds.ABDUCTOR_spaceman_alert, 5);
		Create2DPoolSource (Sounds.ABDUCTOR_meteor_ground, 3);
		Create2DPoolSource (Sounds.ABDUCTOR_AA_fire, 5);
		Create2DPoolSource (Sounds.ABDUCTOR_AA_mount, 2);

		// 3D SOURCES
		Create3DPoolSource (Sounds.ABDUCTOR_AA_hit, 5);
		Create3DPoolSource (Sounds.ABDUCTOR_missile_explosion, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_rocket_explosion, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_meteor_UFO, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_bunker_doorDOWN, 5);
		Create3DPoolSource (Sounds.ABDUCTOR_bunker_doorUP, 5);
		Create3DPoolSource (Sounds.ABDUCTOR_satellite_explode, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_tesla_device, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_meteor_falling, 3);
		Create3DPoolSource (Sounds.ABDUCTOR_rocket_jet, 3);

		// 3D SPACEMAN SOUNDS
		foreach (AudioClip clip in Sounds.SpacemanScreams) {
			// Each clip from the Screams folder becomes its own pool key with one prebuilt source.
			Create3DPoolSource (clip, 1);
		}
	}

	void Create2DPoolSource (AudioClip clip, int instances = 1) {

		List<AudioSource> list = new List<AudioSource> ();

		// An instances value below 1 leaves an empty list, and the grow path in Play2DClipFromPool
		// then has no first source to copy a clip from.
		for (int i = 0; i < instances; i++) {
			AudioSource source = gameObject.AddComponent<AudioSource> ();
			source.clip = clip;
			source.spatialBlend = 0f;
			source.playOnAwake = false;
			list.Add (source);

		}	

		pool.Add (clip.name, list);
	}

	void Create3DPoolSource (AudioClip clip, int instances = 1) {

		List<AudioSource> list = new List<AudioSource> ();

		for (int i = 0; i < instances; i++) {
			// Each 3D source gets its own child object, so Play3DClipFromPool can position it
			// without moving the manager or the other sources.
			var sourceObject = new GameObject (clip.name + "Source");
			sourceObject.transform.SetParent (transform);
			AudioSource source = sourceObject.AddComponent<AudioSource> ();
			source.clip = clip;
			source.spatialBlend = 1f;
			source.playOnAwake = false;      
			list.Add (source);

		}	

		pool.Add (clip.name, list);
	}

	AudioSource Play2DClipFromPool (string clipName, float volume, bool loop = false) {
		// Takes the first source that isn't playing. With all 3 capture sources busy, a fourth
		// call falls through, adds a fourth source and appends it, so that list holds 4 from then
		// on.
		foreach (AudioSource source in pool[clipName]) {
			if (!source.isPlaying) {
				source.volume = volume;
				source.Play ();
				source.loop = loop;
				return source;
			}
		}
		// If it's still in here, we need to create another instance
		Debug.Log ("Added new audio source becuase it ran out of instances: " + clipName);
		var newSource = gameObject.AddComponent<AudioSource> ();
		newSource.volume = volume;
		// The clip is copied from the first pooled source, so this path relies on the list holding
		// at least one entry.
		newSource.clip = pool [clipName] [0].clip;
		newSource.spatialBlend = 0f;
		newSource.loop = loop;
		newSource.Play ();

		pool [clipName].Add (newSource);
		return newSource;
	}

	AudioSource Play3DClipFromPool (string clipName, Vector3 position, float volume, bool loop = false) {
		foreach (AudioSource source in pool[clipName]) {
			if (!source.isPlaying) {
				// The position is set before Play so the sound starts at the requested point.
				source.transform.position = position;
				source.volume = volume;
				source.Play ();
				source.loop = loop;
				return source;
			}
		}
		// Make a new source here, add it dynamically

		Debug.Log ("Added new audio source becuase it ran out of instances: " + clipName);
		// Parented to this manager like the pooled ones, so it outlives a stage load while in the pool.
		var sourceObject = new GameObject ();
		sourceObject.transform.SetParent (transform);
		sourceObject.transform.position = position;
		var newSource = sourceObject.AddComponent<AudioSource> ();
		newSource.volume = volume;
		newSource.clip = pool [clipName] [0].clip;
		// Fully 3D like the prebuilt sources, so the distance to the listener shapes how loud it
		// is.
		newSource.spatialBlend = 1f;
		newSource.loop = loop;
		newSource.Play ();

		pool [clipName].Add (newSource);
		return newSource;
	}

	#endregion

}
