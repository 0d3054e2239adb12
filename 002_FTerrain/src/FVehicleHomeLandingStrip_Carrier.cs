using UnityEngine;

/// <summary>
/// An aircraft carrier's strip: a plane spawned on it is locked on the catapult and launched along
/// the catapult when its pilot gives full throttle.
/// </summary>
public class FVehicleHomeLandingStrip_Carrier : FVehicleHomeLandingStrip
{
	public Transform catapultPosition;

	/// <summary>
	/// Speed given at launch, in scene units per second.
	/// </summary>
	public float launchSpeed = 300f;

	public float launchThrottle = 0.9f;

	VehicleController lockedVehicle;

	/// <summary>
	/// Puts the vehicle on the catapult and holds it there (kinematic) until launch.
	/// </summary>
	public void LockOnCatapult(VehicleController vc)
	{
		if(vc == null)
			return;

		Transform cat = catapultPosition != null ? catapultPosition : GetSpawnPosition(-1, vc);

		vc.CReset(cat.position, cat.rotation);

		if(vc.this_rigidbody != null)
			vc.this_rigidbody.isKinematic = true;

		lockedVehicle = vc;
	}

	void Launch()
	{
		if(lockedVehicle == null)
			return;

		Transform cat = catapultPosition != null ? catapultPosition : GetSpawnPosition(-1, lockedVehicle);

		if(lockedVehicle.this_rigidbody != null)
		{
			lockedVehicle.this_rigidbody.isKinematic = false;
			lockedVehicle.this_rigidbody.velocity = cat.forward * launchSpeed;
		}

		lockedVehicle = null;
	}

	public void Update()
	{
		if(lockedVehicle == null || lockedVehicle.player == null || !lockedVehicle.player.isLocal || MainController.inputController == null)
			return;

		FInputChannel throttle = MainController.inputController.GetInput(InputId.Throttle);

		if(throttle != null && throttle.fValue >= launchThrottle && !GameController.playerVehicleLock)
			Launch();
	}
}
