using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// A checkpoint of a game mode (race gate, mission waypoint), listed in FGameMode.checkpoints, which
/// gives it its id (Setup) and activates the one to reach next (GameActivate). A vehicle passing its
/// trigger while the mode runs reports CheckpointReached to the mode; the local player passing it as
/// his next checkpoint gets timeToAdd on the game timer.
/// </summary>
public class FGameModeCheckpoint : FTrigger
{
	[Serializable]
	[XmlRoot("FGameModeCheckpointSerializedState")]
	public class FGameModeCheckpointSerializedState
	{
		public FGameModeCheckpointType type;
		public float timeToAdd;
		public string respawnVehicleHomeName;

		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;

		public string prefabName;

		public FGameModeCheckpointSerializedState()
		{
		}

		/// <summary>
		/// prefabName is the GameObject name, as for coins; the original time is stored, not the
		/// arcade-doubled one.
		/// </summary>
		public FGameModeCheckpointSerializedState(FGameModeCheckpoint c)
		{
			type = c.type;
			timeToAdd = c.originalTimeToAdd;
			respawnVehicleHomeName = c.respanwVehicleHome != null ? c.respanwVehicleHome.name : null;

			position = c.transform.position;
			rotation = c.transform.rotation;
			scale = c.transform.localScale;

			prefabName = c.gameObject.name;
		}
	}

	public FGameModeCheckpointType type;

	public float timeToAdd;
	[HideInInspector]
	public float originalTimeToAdd;

	/// <summary>
	/// Where a player who passed this checkpoint respawns (with FGameMode.allowLastCheckpointSpawn).
	/// </summary>
	public FVehicleHome respanwVehicleHome;

	/// <summary>
	/// Shown while this is a checkpoint to reach, or always with FGameMode.allCheckpointsVisible.
	/// </summary>
	public GameObject[] displayObjects;

	public FGameMode gameMode;
	public int checkpointId = -1;
	public bool isActive;

	public virtual void Awake()
	{
		originalTimeToAdd = timeToAdd;
	}

	public void Setup(FGameMode gm, int id)
	{
		gameMode = gm;
		checkpointId = id;
		isActive = false;

		ResetTrigger();
		ToggleDisplay(gm != null && gm.allCheckpointsVisible);
	}

	public void GameActivate()
	{
		isActive = true;

		if(!gameObject.activeSelf)
			gameObject.SetActive(true);

		ToggleDisplay(true);
	}

	void ToggleDisplay(bool st)
	{
		if(displayObjects == null)
			return;

		for(int i = 0; i < displayObjects.Length; i++)
		{
			if(displayObjects[i] != null)
				displayObjects[i].SetActive(st);
		}
	}

	public override void Communicate(GameObject obj)
	{
		base.Communicate(obj);

		if(gameMode == null || !gameMode.gameStarted || gameMode.gameEnded || obj == null)
			return;

		VehicleController vc = obj.GetComponentInParent<VehicleController>();
		if(vc == null || vc.player == null)
			return;

		FGameModePlayer gmPl = gameMode.GetGMPlayer(vc.player);

		if(gmPl != null && gmPl.nextCheckpointId == checkpointId && vc.player.isLocal)
		{
			if(timeToAdd > 0f && GameController.timer != null)
				GameController.timer.AddRemainingTime(timeToAdd);

			isActive = false;
			if(!gameMode.allCheckpointsVisible)
				ToggleDisplay(false);
		}

		gameMode.CheckpointReached(this, vc.player, checkpointId);
	}

	public FGameModeCheckpointSerializedState ToSerializedState()
	{
		return new FGameModeCheckpointSerializedState(this);
	}

	public void LoadFrom(FGameModeCheckpointSerializedState obj)
	{
		type = obj.type;
		timeToAdd = obj.timeToAdd;
		originalTimeToAdd = obj.timeToAdd;

		if(!string.IsNullOrEmpty(obj.respawnVehicleHomeName) && GameController.vehicleHomesController != null)
			respanwVehicleHome = GameController.vehicleHomesController.GetVehicleHome(obj.respawnVehicleHomeName);

		transform.position = obj.position;
		transform.rotation = obj.rotation;
		if(obj.scale != Vector3.zero)
			transform.localScale = obj.scale;
	}

	/// <summary>
	/// Called by the game mode before it is destroyed: the checkpoint stops reporting to it.
	/// </summary>
	public void PrepareDestroy()
	{
		gameMode = null;
		isActive = false;
		onTriggered = null;
	}
}
