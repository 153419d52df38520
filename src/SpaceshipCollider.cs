/*
 * Passes trigger hits on this object to the SpaceshipController on the root object, which it looks
 * up on the first hit and then keeps.
 */
using UnityEngine;

public class SpaceshipCollider : MonoBehaviour {
	private SpaceshipController controller;

	private void OnTriggerEnter(Collider coll) {
		if(controller == null) {
			controller = transform.root.GetComponent<SpaceshipController>();
		}
		controller.MyOnTriggerEnter(coll);
	}
}
