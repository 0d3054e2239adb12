/*
 * Plane controller that scales the rigidbody's inertia tensor by FUnitConverter.scale_factor and
 * sets grounded from its landing gears. The first MultiplyInertiaTensor call stores the
 * physics-computed tensor in originalInertiaTensor if none was set. CUpdate re-applies the scaled
 * tensor whenever the rigidbody's tensor stops matching it, and ResetRigidbody applies it after
 * the base reset. CReset broadcasts SetGearState with true to this object and its children before
 * the base reset.
 */
using UnityEngine;

public class RCPlaneController : RCVehicleController {
	
	public 	bool	scaleInertiaTensor = true;
	public	bool	constantInertiaTensor = true;
	
	public 	Vector3	originalInertiaTensor;
	protected Vector3	multipliedInertiaTensor;
	

	
	public override void Start()
	{
		base.Start();
		
		if(scaleInertiaTensor)
			MultiplyInertiaTensor();
	}
	
	public virtual void MultiplyInertiaTensor()
	{
		// Zero means no tensor was entered, so the rigidbody's own tensor is used. If that is zero
		// too, nothing is scaled.
		if(originalInertiaTensor == Vector3.zero)
			originalInertiaTensor = rigidbody.inertiaTensor;
		
		if(originalInertiaTensor != Vector3.zero)
		{
			multipliedInertiaTensor =  originalInertiaTensor * FUnitConverter.scale_factor;
			SetMultipliedInertiaTensor();
		}
	}
	
	public virtual void SetMultipliedInertiaTensor()
	{
		rigidbody.inertiaTensor = multipliedInertiaTensor;
	}
	
	public override void ResetRigidbody()
	{
		base.ResetRigidbody();

		if(this_rigidbody != null && originalInertiaTensor!=Vector3.zero)
			rigidbody.inertiaTensor = originalInertiaTensor * FUnitConverter.scale_factor;
	}
	
	int actualLandingGear_groundedCount=0;
	int actualLandingGear_count=0;
	
	public override void CUpdate()
	{
		// A zero multipliedInertiaTensor means no scaling has happened yet, which keeps this check
		// off.
		if(scaleInertiaTensor && this_rigidbody!=null && this_rigidbody.inertiaTensor != multipliedInertiaTensor && multipliedInertiaTensor!=Vector3.zero)
		{
			if(constantInertiaTensor)
				this_rigidbody.inertiaTensor = originalInertiaTensor * FUnitConverter.scale_factor;
			else
				MultiplyInertiaTensor();
			
			// The centre of mass is refreshed together with the tensor.
			UpdateCenterOfMass();
		}
		
		// Gears are only counted within 10 units of ground height; higher up, grounded keeps its
		// last value.
		if(landingGears!=null && groundHeight<10){
			
			actualLandingGear_count=0;
			actualLandingGear_groundedCount=0;
			
			for(int i=0;i<landingGears.Length;i++)
			{
				
				if(landingGears[i]!=null){
					
					actualLandingGear_count++;
					
					if(landingGears[i].IsGrounded()){
						actualLandingGear_groundedCount++;
					}
				}
			}
			
			// One touching gear is enough: with three gears and only one on the ground, grounded
			// is true.
			if(actualLandingGear_groundedCount>0){
				grounded=true;
			}else{
				grounded=false;
			}
			
		}
		
		base.CUpdate();

	}
	
	public override void CReset (Vector3 position, Quaternion rotation = default(Quaternion))
	{
		
		gameObject.BroadcastMessage("SetGearState", true, SendMessageOptions.DontRequireReceiver);
		base.CReset (position, rotation);
	}
	
}
