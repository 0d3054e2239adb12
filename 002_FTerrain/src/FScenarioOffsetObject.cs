/*
 * Keeps an object in place under a world origin shift. It subscribes to
 * GameController.onGeneralPositionOffsetUpdate in Awake and unsubscribes in OnDestroy. On each
 * shift it subtracts the offset from the rigidbody and transform positions.
 */
using UnityEngine;
#pragma warning disable 1591

/// <summary>
/// this will reacto to origin offset 
/// </summary>
public class FScenarioOffsetObject : MonoBehaviour
{
	public Rigidbody thisRigidbody ;
	public Transform thisTransform ;
	
	private Vector3 vel ;
	private Vector3 angVel ;
	
	
	public virtual  void Awake() {
			Setup() ;
			GameController.onGeneralPositionOffsetUpdate += OffsetUpdate;
	}
	
	public virtual void OnDestroy() {
			GameController.onGeneralPositionOffsetUpdate -= OffsetUpdate;
	}
	
	public virtual void Setup() {			
		
			// Without a set rigidbody, the one on thisTransform's object is preferred, falling
			// back to this object's own.
			if(thisRigidbody == null) 
				if(thisTransform != null) 
					thisRigidbody = thisTransform.gameObject.rigidbody ;
				else 
					thisRigidbody = gameObject.rigidbody ;
		
		if(thisTransform == null)
			thisTransform = transform ;
	}
	
	public virtual void OffsetUpdate(Vector3 oft) {
			if(thisRigidbody != null) {
					vel = thisRigidbody.velocity ;
					angVel = thisRigidbody.angularVelocity ;
					// Both the rigidbody and the transform are moved by the same offset.
					thisRigidbody.position -= oft ;
			}
			
			if(thisTransform != null) {
					thisTransform.position -= oft ;
			}
	}
}
