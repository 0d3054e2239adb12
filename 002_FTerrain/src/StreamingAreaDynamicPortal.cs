/*
 * Trigger portal that finds its StreamingArea by name at Start and forwards trigger enter and exit
 * to that area's portal handlers.
 */
using UnityEngine;

[AddComponentMenu("Streaming/Streaming Area Dynamic Portal")]
public class StreamingAreaDynamicPortal : MonoBehaviour {
	protected StreamingArea streamingArea;
	public string nameOfAreaToLoad;
	
	private void Awake() {
		// A missing collider is replaced by a BoxCollider; either way it is made an enabled
		// trigger on the StreamingArea layer.
		Collider portalcoll = this.collider;
		if (portalcoll == null) {
			Debug.LogError("No collider on SA Dynamic Area Portal. Adding one.", this.gameObject);
			portalcoll = this.gameObject.AddComponent<BoxCollider>();
		}
		
		portalcoll.isTrigger = true;
		portalcoll.enabled = true;
		this.gameObject.layer = LayerMask.NameToLayer("StreamingArea");
	}
	
	private void Start() {
		// A failed lookup only logs, leaving the triggers ignored.
		streamingArea = StreamingArea.FindByName(nameOfAreaToLoad);
		if (streamingArea == null) {
			Debug.LogError(string.Format("{0} cannot find any area named '{1}'.", this.gameObject.name, nameOfAreaToLoad));
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if (streamingArea != null)
			streamingArea.PortalEnter(other);
	}
	
	void OnTriggerExit(Collider other) {
		if (streamingArea != null)
			streamingArea.PortalExit(other);
	}
}
