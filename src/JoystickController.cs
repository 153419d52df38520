/*
 * On-screen thumb stick. While dragging, it follows the first touch, clamped to 46 units from its
 * rest spot on each axis, and exposes a scaled direction.
 */
using UnityEngine;

public class JoystickController : MonoBehaviour {
	private bool dragging;
	private Vector2 startPosition;

	public Vector2 direction {
		get;
		private set;
	}

	public void UsingJoystick(bool state) {
		if (state) {
			dragging = true;
		} else {
			dragging = false;
			transform.localPosition = startPosition;
			// The stick is back at rest here, so the difference is zero and its normalized value
			// is the zero vector, which leaves direction at zero after release.
			direction = ((Vector2)transform.localPosition - startPosition).normalized;
		}
	}

	void Awake() {
		startPosition = transform.localPosition;
	}
	
	public void Update() {
		if (dragging) {
			if (Input.touchCount > 0) {
				transform.position = Input.GetTouch(0).position;
				transform.localPosition = new Vector2(
					Mathf.Clamp(transform.transform.localPosition.x, startPosition.x - 46, startPosition.x + 46),
					Mathf.Clamp(transform.transform.localPosition.y, startPosition.y - 46, startPosition.y + 46)
				);

				Vector2 dirVec = (Vector2)transform.localPosition - startPosition;

				// Divided by 65 rather than 46, so a full push on one axis gives a length of about
				// 0.71, and a full corner push (46, 46) gives about 1.0.
				direction = dirVec.normalized * (dirVec.magnitude / 65f);
			}
		}
	}
}
