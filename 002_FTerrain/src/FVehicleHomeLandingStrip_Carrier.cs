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
	public float launchSpeed = 90f;

	public float launchThrottle = 0.9f;

	VehicleController lockedVehicle;
	Vector3 lockedPosition;

	/// <summary>
	/// Puts the vehicle on the catapult and holds it there (kinematic) until launch, or until it is put elsewhere.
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
		lockedPosition = vc.this_transform.position;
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
		// A vehicle put elsewhere (another start location) is no longer on the catapult: let it go.
		if(lockedVehicle != null && (lockedVehicle.this_transform.position - lockedPosition).sqrMagnitude > 1f)
		{
			if(lockedVehicle.this_rigidbody != null)
				lockedVehicle.this_rigidbody.isKinematic = false;

			lockedVehicle = null;
		}

		if(lockedVehicle == null || lockedVehicle.player == null || !lockedVehicle.player.isLocal || MainController.inputController == null)
			return;

		FInputChannel throttle = MainController.inputController.GetInput(InputId.Throttle);

		if(throttle != null && throttle.fValue >= launchThrottle && !GameController.playerVehicleLock)
			Launch();
	}
}
