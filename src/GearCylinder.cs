/*
 * Loops a gear sound on this object. Every 0.3 seconds it sets the volume to 0.25 while the
 * spaceship's squared distance is under 500 (about 22.4 units) and sound is on. Otherwise it sets
 * the volume to zero. The source is created only once, but each StartSound call starts another
 * polling loop.
 */
using UnityEngine;
using System.Collections;

public class GearCylinder : MonoBehaviour {
	private AudioSource audio;
	private Transform trans;

	public void StartSound() {
		StartCoroutine(PlayWithDistanceCo());
	}
	
	private IEnumerator PlayWithDistanceCo() {
		if (audio == null) {
			audio = gameObject.Attach3DAudioSource(Sounds.ABDUCTOR_gear_cylinder, 1.0f);
			audio.loop = true;
			audio.maxDistance = 15.0f;
			audio.volume = 0.0f;
			audio.priority++;
			audio.Play();
		}

		trans = transform;
		while (true) {
			yield return new WaitForSeconds(0.3f);

			if (Singleton<GameController>.instance.GetSpaceshipController() != null
				&& (Singleton<GameController>.instance.GetSpaceshipController().transform.position - trans.position).sqrMagnitude < 500) {
				if (audio != null && Singleton<LocalSettings>.instance.soundOn) {
					audio.volume = 0.25f;
				}
			} else {
				if (audio != null) {
					audio.volume = 0.0f;
				}
			}
		}
	}
}
