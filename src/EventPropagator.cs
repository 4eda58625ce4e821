/*
 * Forwards mouse over, down and exit events to handlers on the parent and its ancestors.
 */
using UnityEngine;

public class EventPropagator : MonoBehaviour {

	void OnMouseOver () {
		transform.parent?.SendMessageUpwards ("OnMouseOver");
	}

	void OnMouseDown () {
		transform.parent?.SendMessageUpwards ("OnMouseDown");
	}

	void OnMouseExit () {
		transform.parent?.SendMessageUpwards ("OnMouseExit");
	}
}
