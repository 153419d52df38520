/*
 * Starts a looping tesla buzz at this object's position through SoundManager. Every 0.3 seconds it
 * sets the volume to 0.25 while the spaceship's squared distance is under 500 (about 22.4 units)
 * and sound is on, and mutes it otherwise. If SoundManager returns no source, the loop still runs
 * but changes nothing.
 */
using UnityEngine;
using System.Collections;

public class TeslaPillar : MonoBehaviour {
	private AudioSource audioBuzz;
	private Transform trans;

	public void StartSound() {
		StartCoroutine(PlayWithDistanceCo());
	}

	private IEnumerator PlayWithDistanceCo() {
		if (audioBuzz == null) {
			audioBuzz = Singleton<SoundManager>.instance.Play3DLoop(Sounds.ABDUCTOR_tesla_device, transform.position, 0.25f);
			if (audioBuzz != null) {
				audioBuzz.maxDistance = 15.0f;
				audioBuzz.priority++;
				audioBuzz.volume = 0.0f;
			}
		}

		trans = transform;
		while (true) {
			yield return new WaitForSeconds(0.3f);
			
			if (Singleton<GameController>.instance.GetSpaceshipController() != null
				&& (Singleton<GameController>.instance.GetSpaceshipController().transform.position - trans.position).sqrMagnitude < 500) {
				if (audioBuzz != null && Singleton<LocalSettings>.instance.soundOn) {
					audioBuzz.volume = 0.25f;
				}
			} else {
				if (audioBuzz != null) {
					audioBuzz.volume = 0.0f;
				}
			}
		}
	}
}
