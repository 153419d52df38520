/*
 * Turns the object by the normalized axis times speed, as Euler degrees in local space, once per
 * physics step; clockwise true gives the positive direction.
 */
using UnityEngine;
using System.Collections;

public class RotationScript : MonoBehaviour {
	public float speed = 2.0f;
	public Vector3 axis = Vector3.up;

	private float actualSpeed;
	public bool clockwise = false;

	private Vector3 axisNormalised;

	private Coroutine coroutine;

	void Awake() {
		// Direction and axis are fixed here, so later changes to speed, axis or clockwise have no
		// effect.
		actualSpeed = speed * (clockwise ? 1 : -1);
		axisNormalised = axis.normalized;
		Begin();
	}

	/// <summary>
	/// Stops any running spin first, so repeated calls never stack rotations.
	/// </summary>
	public void Begin() {
		if (coroutine != null) {
			StopCoroutine(coroutine);
		}
		coroutine = StartCoroutine(RotateCo());
	}

	public void Stop() {
		if (coroutine != null) {
			StopCoroutine(coroutine);
		}
	}

	private IEnumerator RotateCo() {
		while (true) {
			transform.Rotate(axisNormalised * actualSpeed);
			yield return new WaitForFixedUpdate();
		}
	}
}
