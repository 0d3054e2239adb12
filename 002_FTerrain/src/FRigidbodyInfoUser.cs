/*
 * Lets a body attach itself to a touching rigidbody that carries FRigidBodyInfo, either by turning
 * kinematic and parenting to it or through that body's joint. OnCollisionStay performs the hook,
 * and UnHook undoes it when the vehicle resets or when Update sees enough engine power. jointed
 * and cachedOtherCollider are the shared state that stops repeated hooking.
 */
using UnityEngine;

public class FRigidbodyInfoUser : MonoBehaviour {
	
	public Rigidbody thisRigidbody;
	
	/// <summary>
	/// Zero disables the speed check; otherwise a contact faster than this value is not hooked.
	/// </summary>
	public float minCollisionMagnitude = 0;
	
	public bool hookToJoint = false;
	
	public VehicleController vehicle;
	
	[System.NonSerialized]
	private FRigidBodyInfo tmpInfo;
	
	public float unJointForce;
	public bool jointed = false;
	public float vehicleEngineToUnjoint;
	
	public bool useKinematic = false;
	private Joint currentJoint;
	
	public virtual void Awake(){
		if(thisRigidbody == null){
			thisRigidbody = gameObject.GetComponent<Rigidbody>();
		}
		if(vehicle == null){
			vehicle = gameObject.GetComponent<VehicleController>();
		}
		
		// Awake fills in missing references before RegisterEvents, so a VehicleController on the
		// same object is subscribed.
		RegisterEvents();
	}
	
	public virtual void RegisterEvents(){
		if(vehicle != null){
			vehicle.onVehicleReset += UnHook;
		}
	}
	
	public virtual void DeRegisterEvents(){
		if(vehicle != null){
			vehicle.onVehicleReset -= UnHook;
		}
	}
	
	/// <summary>
	/// Clears jointed and the cached collider, so the next contact may hook again.
	/// </summary>
	public virtual void UnHook(){
		if(useKinematic){
			thisRigidbody.isKinematic = false;
			this.transform.parent = null;
		}
		if(currentJoint != null){
			currentJoint.connectedBody = null;
		}
		jointed = false;
		cachedOtherCollider = null;
	}
	
	Collider cachedOtherCollider = null;
	
	public virtual void OnCollisionStay(Collision other){
		if(other.rigidbody == null || jointed){
			return;
		}
		
		if(minCollisionMagnitude != 0){
			if(other.relativeVelocity.magnitude > minCollisionMagnitude){
				return;
			}
		}
		
		// The same collider as the last check is skipped until UnHook runs, even when that contact
		// did not hook.
		if(cachedOtherCollider != null && other.collider.GetInstanceID() == cachedOtherCollider.GetInstanceID()){
			return;
		}
		
		cachedOtherCollider = other.collider;
		
		tmpInfo = other.rigidbody.gameObject.GetComponent<FRigidBodyInfo>();
		if(tmpInfo != null && hookToJoint){
			
			if(useKinematic){
				thisRigidbody.isKinematic = true;
				// The kinematic path parents instead of using a joint, so no joint is recorded.
				this.transform.parent = tmpInfo.transform;
			}else{
				currentJoint = tmpInfo.JointObj(this.thisRigidbody);
			}
			
			jointed = true;
		}
	}
	
	public void Update(){
		if(jointed && vehicle != null){
			// The threshold scales with engine count: with 4 engines, a power of 0.8 or more
			// unhooks.
			if(vehicle.actualEnginesPower >= 0.2f * vehicle.engines.Length){
				UnHook();
			}
		}
	}
	
}
