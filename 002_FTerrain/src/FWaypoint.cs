/*
 * Serializable waypoint: target transform, arrival radius defaulting to 1, seconds to wait, and
 * handlers for enter and exit messages.
 */
using UnityEngine;

[System.Serializable]
public class FWaypoint {
	public Transform transform;
	public float radius;
	public float waitTime;
	
	public FGeneralObjMessageHandler enterMessages;
	public FGeneralObjMessageHandler exitMessages;
	
	public FWaypoint() {
		this.transform = null;
		this.radius = 1;
		this.waitTime = .0f;
		this.enterMessages = new FGeneralObjMessageHandler();
		this.exitMessages = new FGeneralObjMessageHandler();
	}
}
