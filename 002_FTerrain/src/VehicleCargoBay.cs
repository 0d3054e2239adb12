/*
 * Vehicle addon that carries cargo. Entering a collect zone opens the bay door and records that
 * zone's drop zone. LoadCargo instantiates cargo under the vehicle, up to maxCargo, and queues the
 * drop zone as the local GUI target. Action drops the oldest cargo, but only while the door is
 * open. DeliveredCargo points the GUI back to the collect zone while the drop zone still wants
 * cargo. Outside load areas the door follows aim mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class VehicleCargoBay : FVehicleAddonElectric
{	
	public bool disableCargoInBay;
		
	public int maxCargo = 1;
	
	public Transform dropFromPosition;
	
	public List<GameObject> actualCargo;
		
	public bool bayDoorStatus;
	public string bayDoorAnimation;
	
	private GameObject wantedTgt;

	private CargoDropZone actualDropZone;
	private CargoCollectZone actualCollectZone;
	
	private bool onLoadArea;
	private bool aimMode;
	
	/* Start() */
	
	public void Start ()
	{
		// Setup destroys any cargo already held before starting with an empty list.
		Setup();
	}
	
	/* Setup() */
	
	public void Setup()
	{
		if (actualCargo != null)
		{
			for (int i = 0 ; i < actualCargo.Count ; i++)
			{
				Destroy(actualCargo[i]);
			}
		}
	
		actualCargo = new List<GameObject>();
	}
	
	public override void ToggleAddon (bool st)
	{
		base.ToggleAddon (st);
		
		if (st == false)
		{
			ToggleBayDoor(false);
		}
		
		else
		{
			if (aimMode)
			{
				ToggleBayDoor(true);	
			}
		}
	}
	
	public void ToggleBayDoor(bool st)
	{
		// The state changes only with a controller and an animation name; otherwise the call is
		// ignored and bayDoorStatus is unchanged.
		if (bayDoorStatus == st)
			return;
		
		if ((controller != null) && (!string.IsNullOrEmpty(bayDoorAnimation)))
		{							
			float dir = 1;
			
			bayDoorStatus = st;
			
			if (st == false)
			{
				// Closing plays the same door animation backwards.
				dir = -1;
			}
			
			if (controller.graphics.mainAnimation != null)
			{
				controller.graphics.mainAnimation.PlayAnimation(bayDoorAnimation, dir);
			}
		}
	}
	
	public override void Action ()
	{
		if (bayDoorStatus == false)
		{		
			if (IsLocal())
			{
				GameController.sceneGUIController.comicBubble.ShowBubble("Toggle Aim mode to open cargo bay", string.Empty, 4f, null);
			}
			
			return;
		}	
		
		// The cargo is released before the base action runs.
		DropCargo();
		
		base.Action ();
	}
	
	public void DropCargo()
	{
		// Index 0 is the oldest loaded cargo, so drops are first in, first out.
		if ((actualCargo != null) && (actualCargo.Count > 0) && (actualCargo[0] != null))
		{
			if (disableCargoInBay)
			{
				actualCargo[0].SetActive(true);
			}
			
			actualCargo[0].transform.position = dropFromPosition.position;
							
			actualCargo[0].transform.parent = null;
			
			// Detached cargo is notified with Drop2 and the bay as argument; no receiver is
			// required.
			actualCargo[0].SendMessage("Drop2", this, SendMessageOptions.DontRequireReceiver);

			actualCargo.RemoveAt(0);
		}
	}
	
	public GameObject LoadCargo(FGameModeMissionCargo gameModeController, GameObject cargoPrefab)
	{
		if (active == false)
		{
			Debug.Log("VehicleCargoBay  Loading cargo with bay not active !!!");
			return null;
		}
	
		GameObject cargo = null;
		
		if (actualCargo.Count < maxCargo)
		{
			cargo = (GameObject) Instantiate (cargoPrefab);
			cargo.transform.parent = transform;
			cargo.transform.position = dropFromPosition.position;
			cargo.transform.rotation = dropFromPosition.rotation;	
				
			cargo.SendMessage("PlayerSetup", controller.player, SendMessageOptions.DontRequireReceiver);	
			cargo.SendMessage("GameModeSetup", gameModeController, SendMessageOptions.DontRequireReceiver);
			cargo.SendMessage("Loaded", SendMessageOptions.DontRequireReceiver);
		
			if (disableCargoInBay)
			{
				cargo.SetActive(false);
			}
			
			actualCargo.Add(cargo);
			
			// Requires an earlier OnLoadArea with a non-null zone, since actualDropZone is read
			// here.
			wantedTgt = actualDropZone.gameObject;
		}
		
		else
		{
			// A full bay returns null and only logs to the local console.
			if (IsLocal())
			{
				FConsole.LogGameMode("Cargo Bay FULL");
			}
		}
		
		UpdateGUI();
		
		return cargo;
	}
	
	public virtual void OnLoadArea(CargoCollectZone zn)
	{
		actualCollectZone = zn;
		
		// The door opens even for a null zone, but the previous drop zone is kept.
		onLoadArea = true;
		
		if (zn != null)
		{
			actualDropZone = zn.dropZone;
		}
		
		ToggleBayDoor(true);
	}
	
	public virtual void LeftLoadArea(CargoCollectZone zn)
	{
		ToggleBayDoor(false);
		
		onLoadArea = false;
	}
	
	public override void LocalPlayerGUIUpdate()
	{
		if ((GameController.sceneGUIController != null) &&
			(GameController.sceneGUIController.addonDisplay != null))
		{
			GameController.sceneGUIController.addonDisplay.UpdateLabel(string.Empty + actualCargo.Count + "/" + maxCargo);
			
			if (wantedTgt != null)
			{
				// The queued target is handed to the GUI once, then cleared.
				GameController.SetTarget(wantedTgt.gameObject);
				wantedTgt = null;
			}			
		}
	}
	 
	
	public void DeliveredCargo()
	{
		if ((actualDropZone != null) &&
		    (actualCargo.Count == 0))
		{
			// Only once the bay is empty and the drop zone still wants more cargo does the GUI
			// point back to the collect zone.
			if (actualDropZone.wantedCargos != actualDropZone.receivedCargo)
			{
				wantedTgt = actualDropZone.collectZone.gameObject;	
			}
		}
		
		UpdateGUI();
	}
	
	public override void LocalAimModeOn ()
	{
		base.LocalAimModeOn();
		
		aimMode = true;
		ToggleWeaponPointer(true);
			
		// Inside a load area the door stays as OnLoadArea and LeftLoadArea set it.
		if (onLoadArea)
			return;

		ToggleBayDoor(true);
	}
	
	public override void LocalAimModeOff ()
	{
		base.LocalAimModeOff();
		
		aimMode = false;
		
		ToggleWeaponPointer(false);
		
		if (onLoadArea)
			return;
		
		ToggleBayDoor(false);
	}
}
