using UnityEngine;
using System;

/// <summary>
/// An airstrip home with several spawn slots (spawnPositions_info) that remember the vehicle placed
/// on them, and a sign the game modes light up as target or colour by team.
/// </summary>
public class FVehicleHomeLandingStrip : FVehicleHome
{
	[Serializable]
	public class SpawnPositionInfo
	{
		public Transform position;

		[NonSerialized]
		public VehicleController vehicle;
	}

	public FAirstripSign airstripSign;

	public SpawnPositionInfo[] spawnPositions_info;

	public override Transform GetSpawnPosition(int posId, VehicleController vc)
	{
		return GetSpawnPosition(posId, -1, vc);
	}

	/// <summary>
	/// The slot posId, or else the slot inTeamId, wrapped to the slot count; when another vehicle
	/// holds that slot the first free one is taken. With both ids negative (or no slots) this is the
	/// strip's default spawn position. A given vehicle is recorded on the slot it gets.
	/// </summary>
	public Transform GetSpawnPosition(int posId, int inTeamId, VehicleController vc)
	{
		int id = posId >= 0 ? posId : inTeamId;

		if(id < 0 || spawnPositions_info == null || spawnPositions_info.Length == 0)
			return base.GetSpawnPosition(posId, vc);

		id %= spawnPositions_info.Length;

		if(!IsSlotFree(id, vc))
		{
			for(int i = 0; i < spawnPositions_info.Length; i++)
			{
				if(IsSlotFree(i, vc))
				{
					id = i;
					break;
				}
			}
		}

		SpawnPositionInfo info = spawnPositions_info[id];
		if(info == null || info.position == null)
			return base.GetSpawnPosition(posId, vc);

		if(vc != null)
		{
			RemoveVehicleFromSpawnPosition(vc);
			info.vehicle = vc;
		}
		return info.position;
	}

	bool IsSlotFree(int id, VehicleController vc)
	{
		SpawnPositionInfo info = spawnPositions_info[id];
		return info != null && info.position != null && (info.vehicle == null || info.vehicle == vc);
	}

	public void RemoveVehicleFromSpawnPosition(VehicleController vc)
	{
		if(spawnPositions_info == null)
			return;

		for(int i = 0; i < spawnPositions_info.Length; i++)
		{
			if(spawnPositions_info[i] != null && spawnPositions_info[i].vehicle == vc)
				spawnPositions_info[i].vehicle = null;
		}
	}

	public bool isVehicleLanded(VehicleController vc)
	{
		return vc != null && vehiclesAtHome.Contains(vc);
	}
}
