/*
 * Lets a finger or the left mouse button drag a body that also carries an Olive, then throws it on
 * release. Nothing here calls ParseInput, so another script must call it once a frame; any touch
 * takes precedence over the mouse.
 */
using UnityEngine;

public class DragRigidBody : MonoBehaviour {

	private Rigidbody body;
	private Vector3 offset;
	private Vector3 velocity;

	public void ParseInput () {
		if (!enabled) {
			body = null;
			return;
		}

		Vector3 position = Input.mousePosition;
		bool down = Input.GetMouseButtonDown(0);
		bool up = Input.GetMouseButtonUp(0);
		if (Input.touchCount > 0) {
			Touch touch = Input.touches[0];
			position = touch.position;
			down = touch.phase == TouchPhase.Began;
			up = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
		}

		Camera cam = GetComponent<PageController>().pageCamera.GetComponent<Camera>();
		Vector3 point = cam.ScreenToWorldPoint(position);

		if (down) {
			RaycastHit hit;
			if (Physics.Raycast(cam.ScreenPointToRay(position), out hit) && hit.transform.GetComponent<Olive>()) {
				body = hit.transform.GetComponent<Rigidbody>();
				offset = body.transform.position - point;
				velocity = Vector3.zero;
			}
		} else if (body != null) {
			if (up) {
				body.velocity = velocity;
				body = null;
			} else if (Time.deltaTime > 0) {
				Vector3 target = point + offset;
				// Only x and y follow the pointer; the body keeps its own depth.
				target.z = body.transform.position.z;
				// For example, a 0.3-unit move in a 0.02 s frame stores 15 units per second, which
				// the body gets on release.
				velocity = (target - body.transform.position) / Time.deltaTime;
				body.transform.position = target;
				// Zeroed on every held frame, so physics doesn't carry the body away from the
				// position set here.
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
			}
		}
	}
}
