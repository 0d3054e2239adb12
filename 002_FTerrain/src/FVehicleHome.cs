using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A base where vehicles spawn and land (helipad, airstrip...), listed by VehicleHomesController,
/// which gives homeId. Its trigger area tells the landing gears they are on a pad
/// (FLandingGear.OnLandingPad); a vehicle that rests in it is at home (GameController.OnVehicleAtBase)
/// until it leaves the area (GameController.OnVehicleLeftBase).
/// </summary>
public class FVehicleHome : MonoBehaviour
{
	public int homeId;

	/// <summary>
	/// Where vehicles spawn; this object's transform when not set.
	/// </summary>
	public Transform spawnPosition;

	/// <summary>
	/// Vehicle types that can use this home; empty for every type.
	/// </summary>
	public FVehicleType[] vehicleTypes;

	/// <summary>
	/// Whether the running game mode lets this home be used (set by FVehicleHomeSpawnInfo).
	/// </summary>
	public bool gameModeAvailable = true;

	/// <summary>
	/// A vehicle inside the area counts as landed below this speed (scene units per second).
	/// </summary>
	public float landedMaxSpeed = 5f;

	protected List<VehicleController> vehiclesAtHome = new List<VehicleController>();

	FTeamInfo team;
	// Colliders of each vehicle inside the area, so a vehicle leaves only when its last collider does.
	Dictionary<VehicleController, int> collidersInside = new Dictionary<VehicleController, int>();

	/// <summary>
	/// The team this home belongs to (FTeamInfo.GameModeSetup); null for everybody.
	/// </summary>
	public FTeamInfo Team
	{
		get { return team; }
		set { team = value; }
	}

	public virtual void Awake()
	{
		if(spawnPosition == null)
			spawnPosition = transform;
	}

	public bool CheckVehicle(FVehicleType tp)
	{
		if(vehicleTypes == null || vehicleTypes.Length == 0)
			return true;

		for(int i = 0; i < vehicleTypes.Length; i++)
		{
			if(vehicleTypes[i] == tp)
				return true;
		}
		return false;
	}

	public bool CheckVehicle(FVehicleType[] tps)
	{
		if(tps == null)
			return false;

		for(int i = 0; i < tps.Length; i++)
		{
			if(CheckVehicle(tps[i]))
				return true;
		}
		return false;
	}

	public bool CanUse(int teamId)
	{
		return team == null || team.id == FTeamInfo.NoTeamId || team.id == teamId;
	}

	public Transform GetSpawnPosition()
	{
		return GetSpawnPosition(-1, null);
	}

	/// <summary>
	/// posId is a spawn slot (a player's inTeam_id); a plain home has one spawn position.
	/// </summary>
	public Transform GetSpawnPosition(int posId)
	{
		return GetSpawnPosition(posId, null);
	}

	public virtual Transform GetSpawnPosition(int posId, VehicleController vc)
	{
		return spawnPosition != null ? spawnPosition : transform;
	}

	public virtual void VehicleAtHome(VehicleController vc)
	{
		if(vc == null || vehiclesAtHome.Contains(vc))
			return;

		vehiclesAtHome.Add(vc);
		vc.VehicleAtHome(true);
		GameController.OnVehicleAtBase(this, vc);
	}

	public virtual void VehicleAway(VehicleController vc)
	{
		if(vc == null || !vehiclesAtHome.Remove(vc))
			return;

		vc.VehicleAtHome(false);
		GameController.OnVehicleLeftBase(this, vc);
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		VehicleController vc = other.GetComponentInParent<VehicleController>();
		if(vc == null)
			return;

		int cnt;
		collidersInside.TryGetValue(vc, out cnt);
		collidersInside[vc] = cnt + 1;
	}

	public virtual void OnTriggerStay(Collider other)
	{
		FLandingGear gear = other.GetComponent<FLandingGear>();
		if(gear != null && gear.controller != null && gear.controller.player != null)
			gear.OnLandingPad(this);

		VehicleController vc = other.GetComponentInParent<VehicleController>();
		if(vc == null || vehiclesAtHome.Contains(vc))
			return;

		float speed = vc.this_rigidbody != null ? vc.this_rigidbody.velocity.magnitude : vc.thisRigidbodyVelocityMagnitude;
		if(speed <= landedMaxSpeed)
			VehicleAtHome(vc);
	}

	public virtual void OnTriggerExit(Collider other)
	{
		VehicleController vc = other.GetComponentInParent<VehicleController>();
		if(vc == null)
			return;

		int cnt;
		collidersInside.TryGetValue(vc, out cnt);
		cnt--;

		if(cnt > 0)
		{
			collidersInside[vc] = cnt;
			return;
		}

		collidersInside.Remove(vc);
		VehicleAway(vc);
	}

	public virtual void OnDestroy()
	{
		vehiclesAtHome.Clear();
		collidersInside.Clear();
		team = null;
	}
}
