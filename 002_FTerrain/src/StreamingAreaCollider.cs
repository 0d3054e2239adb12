/*
 * Forwards this object's trigger enter and exit events to the assigned StreamingArea; with none
 * assigned they are ignored.
 */
using UnityEngine;

[AddComponentMenu("Streaming/Streaming Area Collider")]
public class StreamingAreaCollider : MonoBehaviour {
	public StreamingArea streamingArea;
	
	void OnTriggerEnter(Collider other) {
		if (streamingArea != null)
			streamingArea.ProcessColliderEnter(other);
	}
	
	void OnTriggerExit(Collider other) {
		if (streamingArea != null)
			streamingArea.ProcessColliderExit(other);
	}
}
