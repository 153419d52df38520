using UnityEngine;
using System;

/// <summary>
/// Player settings and progress, each kept in PlayerPrefs: read on every get, written on every set.
/// Sound and music are on by default, movement is tilt (useJoystick off).
/// </summary>
public class LocalSettings : Singleton<LocalSettings> {

	private const string SOUND_ON_KEY = "SoundOn";
	private const string MUSIC_ON_KEY = "MusicOn";
	private const string USE_JOYSTICK_KEY = "UseJoystick";
	private const string HAS_SHOWN_CONTROL_SELECTION_KEY = "HasShownControlSelection";
	private const string HAS_SHOWN_TILT_INSTRUCTIONS_KEY = "HasShownTiltInstructions";
	private const string HAS_SHOWN_THUMB_INSTRUCTIONS_KEY = "HasShownThumbInstructions";

	private Action soundToggleAction;
	private Action musicToggleAction;
	private ProgressData _progressData;

	/// <summary>
	/// Loaded from PlayerPrefs on first use; ProgressData writes its own changes back.
	/// </summary>
	public ProgressData progressData {
		get {
			if (_progressData == null) {
				_progressData = new ProgressData();
			}
			return _progressData;
		}
	}

	/// <summary>
	/// A change calls the action handed in by AssignSoundToggleAction, after the value is saved.
	/// </summary>
	public bool soundOn {
		get { return GetBool(SOUND_ON_KEY, true); }
		set {
			bool changed = soundOn != value;
			SetBool(SOUND_ON_KEY, value);
			if (changed && soundToggleAction != null) {
				soundToggleAction();
			}
		}
	}

	/// <summary>
	/// A change calls the action handed in by AssignMusicToggleAction, after the value is saved.
	/// </summary>
	public bool musicOn {
		get { return GetBool(MUSIC_ON_KEY, true); }
		set {
			bool changed = musicOn != value;
			SetBool(MUSIC_ON_KEY, value);
			if (changed && musicToggleAction != null) {
				musicToggleAction();
			}
		}
	}

	/// <summary>
	/// True for the on-screen thumb stick, false for tilt.
	/// </summary>
	public bool useJoystick {
		get { return GetBool(USE_JOYSTICK_KEY, false); }
		set { SetBool(USE_JOYSTICK_KEY, value); }
	}

	public bool hasShownControlSelection {
		get { return GetBool(HAS_SHOWN_CONTROL_SELECTION_KEY, false); }
		set { SetBool(HAS_SHOWN_CONTROL_SELECTION_KEY, value); }
	}

	public bool hasShownTiltInstructions {
		get { return GetBool(HAS_SHOWN_TILT_INSTRUCTIONS_KEY, false); }
		set { SetBool(HAS_SHOWN_TILT_INSTRUCTIONS_KEY, value); }
	}

	public bool hasShownThumbInstructions {
		get { return GetBool(HAS_SHOWN_THUMB_INSTRUCTIONS_KEY, false); }
		set { SetBool(HAS_SHOWN_THUMB_INSTRUCTIONS_KEY, value); }
	}

	/// <summary>
	/// Replaces any earlier action; it runs when soundOn changes.
	/// </summary>
	public void AssignSoundToggleAction(Action action) {
		soundToggleAction = action;
	}

	/// <summary>
	/// Replaces any earlier action; it runs when musicOn changes.
	/// </summary>
	public void AssignMusicToggleAction(Action action) {
		musicToggleAction = action;
	}

	/// <summary>
	/// Stored as int 1 or 0, like the unlock flags in ProgressData.
	/// </summary>
	private static bool GetBool(string key, bool defaultValue) {
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}

	private static void SetBool(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}
}
