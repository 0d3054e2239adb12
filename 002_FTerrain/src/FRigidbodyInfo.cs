/*
 * Marks a rigidbody that other bodies can attach to through a FixedJoint. JointObj creates that
 * joint on first use, reuses it afterwards and connects it to the requesting body at their current
 * offset. Awake fills any missing references from the same GameObject.
 */
using UnityEngine;

public class FRigidBodyInfo : MonoBehaviour {
	
	public Rigidbody thisRigidbody;
	public Transform thisTransform;
	
	public bool handleJoint = false;
	public Joint thisJoint;
	
	public float jointBreakForce = 0;
	public float jointBreakTorque = 0;
	
	/// <summary>
	/// Returns null when joints are disabled or when the joint already holds obj, so callers get a
	/// joint only when a new connection was made.
	/// </summary>
	public virtual Joint JointObj(Rigidbody obj){
		if(!handleJoint){
			return null;	
		}
		if(thisJoint == null){
			thisJoint = thisRigidbody.gameObject.AddComponent<FixedJoint>();
			
			// A zero setting leaves Unity's default break limit in place.
			if(jointBreakForce != 0){
				thisJoint.breakForce = jointBreakForce;
			}
			if(jointBreakTorque != 0){
				thisJoint.breakTorque = jointBreakTorque;
			}
			
			// Automatic anchor configuration is off because connectedAnchor is set by hand below.
			thisJoint.autoConfigureConnectedAnchor = false;
		}else{
			if(thisJoint.connectedBody == obj){
				return null;	
			}
		}

        thisJoint.connectedBody = obj;

        // The anchor is this joint's anchor position in the attached body's local space, so the bodies
        // stay at their current offset.
        thisJoint.connectedAnchor = obj.transform.InverseTransformPoint(thisJoint.transform.TransformPoint(thisJoint.anchor));
		return thisJoint;
	}
	
	public virtual void Awake(){
		if(thisTransform == null){
			thisTransform = transform;
		}
		if(thisRigidbody == null){
			thisRigidbody = gameObject.GetComponent<Rigidbody>();
		}
		
		if(thisJoint == null){
			// GetComponentInChildren also searches this GameObject itself.
			thisJoint = gameObject.GetComponentInChildren<Joint>();	
		}
	}
}
