/*
 * Logs an error whenever this object's collider starts a collision or trigger contact, naming both
 * objects and passing this component as the log context.
 */
using UnityEngine;

public class FColliderDebug : MonoBehaviour {
	public void OnCollisionEnter (Collision other) {
		Debug.LogError("FColliderDebug "+ gameObject.name +" OnCollisionEnter "+ other.collider.gameObject.name, this);
	}

	public void OnTriggerEnter (Collider other) {
		Debug.LogError("FColliderDebug "+ gameObject.name +" OnTriggerEnter "+ other.collider.gameObject.name, this);
	}
}
