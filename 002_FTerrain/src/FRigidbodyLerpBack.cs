/*
 * Pulls a rigidbody back toward a stored target pose by adding to its velocity and angular
 * velocity on every physics step. Start takes the starting position and rotation as the target.
 * When an FNetView is present, Start leaves the script enabled only on the local side. OnEnable
 * stops the listed main colliders from colliding with the rest of the hierarchy. FixedUpdate then
 * applies the corrections.
 */
using UnityEngine;
#pragma warning disable 1591

public class FRigidbodyLerpBack : MonoBehaviour {
		public Rigidbody thisRigidbody ;
		public float posLerpSpeed = 3f;
		public float rotLerpSpeed = 3f;
		
		public Vector3 tgtPosition ;
		public Quaternion tgtRotation ;
		
		private Vector3 startDir ;
		
		
	    private float velMag ;
	    private float angVelMag ;
		public float stabForce ;
		public float rotStabForce ;
	 	public float maxDist = 3f ;
	 	public float minDist = .3f ;
		private float rotDiff ;
		private Vector3 rotDiff3;
		private Quaternion rotStabVector ;
		private Vector3 normEulers ;
	 	public float maxRot = 5f ;
	 	public float minRot = .4f ;
	 	public bool absoluteRotDiff ;
	 	
	 	private Vector3 dirDiff ;
		
		public Collider[] mainRigidbodyColliders ;
		private  Collider[] allColliders ;

	
	void Start () {
			thisRigidbody = rigidbody ;
			tgtPosition = rigidbody.position ;
			tgtRotation = rigidbody.rotation ;
			startDir = transform.forward ;

			FNetView myNetView = (FNetView) GetComponent("FNetView");
			if(myNetView != null) {
					// With a network view, only the local instance keeps running FixedUpdate, so
					// remote copies are never pulled here.
					enabled = myNetView.IsLocal;							
			}
	}
	
	
		public void OnEnable() {	
				allColliders = gameObject.GetComponentsInChildren<Collider>() ;
				
				if(allColliders != null && mainRigidbodyColliders != null) {
						for(int i = 0 ; i < mainRigidbodyColliders.Length ; i++) {
								for(int j = 0 ; j < allColliders.Length ; j++ ) {
										// GetComponentsInChildren includes this object's own
										// colliders, so the inequality check stops a collider from
										// being paired with itself; null or disabled entries are
										// skipped.
										if(mainRigidbodyColliders[i] != null && mainRigidbodyColliders[i].enabled && allColliders[j] != null && allColliders[j].enabled && mainRigidbodyColliders[i] != allColliders[j]) 
												Physics.IgnoreCollision(mainRigidbodyColliders[i] ,allColliders[j] ) ;
								}
						}
				}
		}
	
	
	
	void FixedUpdate() {
			velMag = thisRigidbody.velocity.magnitude; 
			angVelMag = thisRigidbody.velocity.magnitude;
			Vector3 distVec = thisRigidbody.position - tgtPosition;
			// Clamping caps the push at stabForce once the body is maxDist or farther away, and
			// nothing is added within minDist. Example: maxDist 3, stabForce 2 and a distance of
			// 1.5 add 1 unit per second of velocity toward the target.
			float dist = Mathf.Clamp(Mathf.Abs(distVec.magnitude) , 0f , maxDist);
			if(dist > minDist ) {
					distVec = -distVec.normalized * (stabForce *(dist / maxDist));
					thisRigidbody.velocity = thisRigidbody.velocity + distVec ;
			}
			
			
			
			rotDiff = Mathf.Clamp(Quaternion.Angle(thisRigidbody.rotation , tgtRotation) , 0 , maxRot);
			dirDiff = Vector3.RotateTowards( transform.forward , startDir , 1f,1f) ;
			rotStabVector = thisRigidbody.rotation * Quaternion.Inverse(tgtRotation);
			// Euler angles run from 0 to 360, so dividing by 360 and folding values above 0.5 to
			// negative gives signed fractions of a turn; 350 degrees becomes about -0.028.
			normEulers = rotStabVector.eulerAngles / 360f ;
			if(normEulers.x > .5f)
					normEulers.x = -(1f - normEulers.x); 
			if(normEulers.y > .5f)
					normEulers.y = -(1f - normEulers.y); 
			if(normEulers.z > .5f)
					normEulers.z = -(1f - normEulers.z); 
			
			
			rotDiff3 = rotStabVector.eulerAngles ;
			rotDiff3.x = Mathf.Clamp(rotDiff3.x , -maxRot , maxRot) ;
			rotDiff3.z = Mathf.Clamp(rotDiff3.z , -maxRot , maxRot) ;
			rotDiff3.y = Mathf.Clamp(rotDiff3.y , -maxRot , maxRot) ;
			
			
			// The added spin opposes the signed offset and grows with the clamped angle. With
			// maxRot 5, any error of 5 degrees or more gets the full rotStabForce.
			thisRigidbody.angularVelocity = thisRigidbody.angularVelocity + normEulers  * -rotStabForce *((rotDiff)/maxRot );
	}
	
	
	
}
