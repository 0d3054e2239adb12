/*
 * Reports foot contacts with their physics material and foot position to the sound controller.
 */
using UnityEngine;

public class FootCollider : MonoBehaviour {
	public FootType type;
	public AiSoundController soundController;
	private Transform thisTransform;
	public bool myLock = false;
	public float timeLimit = .3f;
	private float timeEnd;
	
	public void Start() {
		thisTransform = transform;
	}
	
	void OnCollisionEnter(Collision other) {
		soundController.FootCollision(type, other.collider.sharedMaterial, thisTransform.position);
	}
	
	void OnTriggerEnter(Collider other) {
		// Triggers are throttled: after one is reported, others within timeLimit seconds, 0.3 by
		// default, are ignored.
		if(Time.time < timeEnd)
			return;
		
		timeEnd = Time.time + timeLimit;
		myLock = true;
		soundController.FootCollision(type, other.sharedMaterial, thisTransform.position);
	}
}
