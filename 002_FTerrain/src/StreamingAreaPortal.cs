/*
 * Trigger portal with an inspector-assigned StreamingArea; trigger enter and exit go to its portal
 * handlers, ignored when unassigned.
 */
using UnityEngine;

[AddComponentMenu("Streaming/Streaming Area Portal")]
public class StreamingAreaPortal : MonoBehaviour {
	public StreamingArea streamingArea;
	public Collider portalCollider;
	
	void OnTriggerEnter(Collider other) {
		if (streamingArea != null)
			streamingArea.PortalEnter(other);
	}
	
	void OnTriggerExit(Collider other) {
		if (streamingArea != null)
			streamingArea.PortalExit(other);
	}
}
