using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Helpers for coroutines, audio sources and child lookup.
/// </summary>
public static class Extensions {

	/// <summary>
	/// Runs the action after that many seconds of scaled time, as a coroutine on this behaviour; it
	/// is dropped if the behaviour's object is deactivated or destroyed first.
	/// </summary>
	public static Coroutine ExecuteAfter(this MonoBehaviour behaviour, float seconds, Action action) {
		return behaviour.StartCoroutine(ExecuteAfterCo(seconds, action));
	}

	private static IEnumerator ExecuteAfterCo(float seconds, Action action) {
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>
	/// Adds a 3D AudioSource with the clip to this object, set up but not playing.
	/// </summary>
	public static AudioSource Attach3DAudioSource(this GameObject gameObject, AudioClip clip, float volume = 1) {
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.loop = false;
		source.playOnAwake = false;
		source.spatialBlend = 1f;
		source.maxDistance = SoundManager.MAX_DISTANCE;
		return source;
	}

	/// <summary>
	/// The same as GameObject.Attach3DAudioSource, on the given object.
	/// </summary>
	public static AudioSource Attach3DAudioSource(this MonoBehaviour behaviour, GameObject gameObject, AudioClip clip) {
		return gameObject.Attach3DAudioSource(clip);
	}

	/// <summary>
	/// Moves the volume from one value to the other over the seconds given. Runs on the
	/// SoundManager, so it outlives the caller's object being hidden.
	/// </summary>
	public static Coroutine VolumeFade(this AudioSource source, float from, float to, float seconds) {
		return Singleton<SoundManager>.instance.StartCoroutine(LerpCo(source, value => source.volume = value, from, to, seconds));
	}

	/// <summary>
	/// Moves the pitch from one value to the other over the seconds given, on the SoundManager.
	/// </summary>
	public static Coroutine PitchShift(this AudioSource source, float from, float to, float seconds) {
		return Singleton<SoundManager>.instance.StartCoroutine(LerpCo(source, value => source.pitch = value, from, to, seconds));
	}

	private static IEnumerator LerpCo(AudioSource source, Action<float> set, float from, float to, float seconds) {
		float elapsed = 0f;
		set(from);
		while (elapsed < seconds) {
			yield return null;
			// Stops quietly if the source was destroyed meanwhile.
			if (source == null) {
				yield break;
			}
			elapsed += Time.deltaTime;
			set(Mathf.Lerp(from, to, elapsed / seconds));
		}
		set(to);
	}

	/// <summary>
	/// Depth-first through every descendant, inactive ones too, for the first with that name; the
	/// transform itself is not checked. Null if none.
	/// </summary>
	public static Transform Search(this Transform parent, string name) {
		foreach (Transform child in parent) {
			if (child.name == name) {
				return child;
			}
			Transform found = child.Search(name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Same as Search.
	/// </summary>
	public static Transform FindByName(this Transform parent, string name) {
		return parent.Search(name);
	}
}
