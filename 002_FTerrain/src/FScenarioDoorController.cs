using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Defines an F scenario door controller.
/// </summary>
public class FScenarioDoorController : MonoBehaviour {
	/// <summary>
	/// The doors.
	/// </summary>
	public FScenarioDoor[] doors;
	/// <summary>
	/// The door scene suffix.
	/// </summary>
	public string doorSceneSuffix;
	[HideInInspector]
	private string[] doorNames;
	/// <summary>
	/// The temporary d.
	/// </summary>
	private FScenarioDoor tmpD;
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake()
	{
		// Registers this as the scene's single door controller; a later Awake in another instance
		// replaces it.
		GameController.doorController = this;
		GatherDoors();
	}
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public void OnDestroy()
	{
		// Clears the static reference only if it still points here, so destroying an old
		// controller does not drop a newer one.
		if(GameController.doorController == this)
		{
			GameController.doorController = null;
		}
	}
	/// <summary>
	/// Setups the hints.
	/// </summary>
	/// <param name="showDoorHint">If set to <c>true</c> show door hint.</param>
	public void SetupHints(bool showDoorHint)
	{
		if(doors != null)
		{
			for(int i = 0 ; i <doors.Length ; i++)
			{
				if(doors[i] != null)
				{
					doors[i].HintSetup(showDoorHint);
				}
			}
		}
	}
	/// <summary>
	/// Gathers the doors.
	/// </summary>
	public void GatherDoors()
	{
		// FindObjectsOfType returns only active doors, and the index each door gets here becomes
		// its doorId, so ids depend on scene order and can change between loads.
		doors = GameObject.FindObjectsOfType<FScenarioDoor>();
		doorNames = new string[doors.Length];
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			doors[i].doorId = i;
			doorNames[i] = doors[i].name;
		}
		// Rebuilds the name list from the same array, so doorNames always matches doors index for
		// index.
		doorNames = GatherDoorNames();
	}
	/// <summary>
	/// Gathers the door names.
	/// </summary>
	/// <returns>The door names.</returns>
	public string[] GatherDoorNames()
	{
		string[] result = new string[doors.Length];
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			result[i] = doors[i].name;
		}
		return result;
	}
	/// <summary>
	/// Gets the door.
	/// </summary>
	/// <returns>The door.</returns>
	/// <param name="nm">Nm.</param>
	public FScenarioDoor GetDoor(string nm)
	{
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			// Matches on the GameObject name, so the first of several doors sharing a name wins
			// and the rest are never found by name.
			if(doors[i].name == nm)
			{
				return doors[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Closes all doors.
	/// </summary>
	public void CloseAllDoors()
	{
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			if(!doors[i].ignoreController)
			{
				doors[i].CloseDoor();
			}
		}
	}
	/// <summary>
	/// Opens all doors.
	/// </summary>
	public void OpenAllDoors()
	{
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			if(!doors[i].ignoreController)
			{
				doors[i].OpenDoor();
			}
		}
	}
	/// <summary>
	/// Loads the doors status.
	/// </summary>
	public void LoadDoorsStatus()
	{
		for(int i = 0 ; i < doors.Length ; i ++)
		{
			if(!doors[i].ignoreController)
			{
				// A door with no saved key is treated as open, because the default passed is true;
				// only an explicit false closes it.
				if(FPlayerPrefs.GetBool(doorSceneSuffix + "_Dr_" + doors[i].name,true))
				{
					doors[i].OpenDoor();
				}
				else if(!doors[i].ignoreController)
				{
					doors[i].CloseDoor();
				}
			}
		}
	}
	/// <summary>
	/// Saves the door unlock.
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void SaveDoorUnlock(string[] nm)
	{
		for(int i = 0 ; i < nm.Length ; i ++)
		{
			SaveDoorUnlock(nm[i]);
		}
	}
	/// <summary>
	/// Saves the door unlock.
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void SaveDoorUnlock(string nm)
	{
		tmpD = GetDoor(nm);
		if(tmpD != null)
		{
			if(!tmpD.ignoreController)
			FPlayerPrefs.SetBool(doorSceneSuffix + "_Dr_" + tmpD.name,true,true, LorsaVex.GameDatumMergeCondition.Always);
		}
	}
	/// <summary>
	/// Saves the door unlock.
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void SaveDoorUnlock(List<FGameModeDoorInfo> nm)
	{
		for(int i = 0 ; i < nm.Count ; i ++)
		{
			if(nm != null)
			{
				// Only entries flagged unlockOnSuccess are saved; the rest are left as they are.
				if(nm[i].unlockOnSuccess)
				{
					SaveDoorUnlock(nm[i].name);
				}
			}
		}
	}
	/// <summary>
	/// Opens the door.
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void OpenDoor(string nm)
	{
		tmpD = GetDoor(nm);
		if(tmpD != null)
		{
			if(!tmpD.ignoreController)
			tmpD.OpenDoor();
		}
	}
	/// <summary>
	/// Closes the door.
	/// </summary>
	/// <param name="nm">Nm.</param>
	public void CloseDoor(string nm)
	{
		tmpD = GetDoor(nm);
		if(tmpD != null)
		{
			if(!tmpD.ignoreController)
			tmpD.CloseDoor();
		}
	}
	/// <summary>
	/// Opens the doors.
	/// </summary>
	/// <param name="list">List.</param>
	public void OpenDoors(List<FGameModeDoorInfo> list)
	{
		if(doors == null || doors.Length == 0)
		{
			// Logs but carries on; with no doors every lookup below returns null and each entry
			// logs as not found.
			Debug.LogError("FScenarioDoorController  NO FUCKING DOORS !");
		}
		for(int i = 0 ; i < list.Count ; i ++)
		{
			if(list[i] != null)
			{
				tmpD = GetDoor(list[i].name);
				// A door that ignores the controller is reported as not found here, even though it
				// exists.
				if(tmpD != null && !tmpD.ignoreController)
				{
					tmpD.OpenDoor();
				}
				else
				{
					Debug.LogError("FScenarioDoorController  ERROR !" + list[i] + "  not found");
				}
			}
		}
	}
	/// <summary>
	/// Opens the doors.
	/// </summary>
	/// <param name="list">List.</param>
	public void OpenDoors(string[] list)
	{
		Debug.Log ("FScenarioDoorController OpenDoors "+ list);
		if(doors == null || doors.Length == 0)
		{
			Debug.LogError("FScenarioDoorController  NO FUCKING DOORS !");
		}
		for(int i = 0 ; i < list.Length ; i ++)
		{
			tmpD = GetDoor(list[i]);
			if(tmpD != null)
			{
				// Unlike the list overload, this opens doors even when they are set to ignore the
				// controller.
				tmpD.OpenDoor();
			}
			else
			{
				Debug.LogError("FScenarioDoorController  ERROR !" + list[i] + "  not found");
			}
		}
	}
}
