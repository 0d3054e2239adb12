/*
 * Lists the vehicles for the current track, filtered by a class dropdown. When the track has a
 * custom vehicle list, that list is used and the dropdown is hidden. Selecting a vehicle loads its
 * display prefab asynchronously, instantiates it at vehicleDisplayPosition and applies its display
 * mode, camera zoom and saved or default color. NextOk saves the color only when it differs from
 * the vehicle's default.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class FGUIMenuVehicleSelectPanel : FGUIMainMenuDataSelectionPanel 
{
	public dfDropdown vehicleClassList;
	public FGUIColorSelectorPanel colorSelector;
	public Transform vehicleDisplayPosition;
	public GameObject actualVehicle;
	public FVehicleInfo actualVehicleInfo;

	public Transform[] zoomVehicleCameraPosition;

	public dfControl vehicleOptions;
	public Cubemap menuCubemap;

 	public FMenuCameraTargetInfo[] vehicleZoomPositions;
	/// <summary>
	/// Matches the dropdown items by index: entry i is the class shown at dropdown index i.
	/// </summary>
	FVehicleClass[] actualVehicleClasses;

	bool eventsRegistered;

	/// <summary>
	/// Set in DisplayItem and cleared in DisplayItemAsync. Selections made while a load is pending
	/// are ignored.
	/// </summary>
	bool displayLock;

	int cameraZoomLevel;

	Color chosenColor;
	Color defaultColor;

	//---------------------------------------------------------
	//events
	//-----------------------------------------
	private void RegisterEvents()
	{
		if(eventsRegistered)
		{ return; }

		vehicleClassList.SelectedIndexChanged  += VehicleClassChange;
		
		eventsRegistered = true;
	}

	private void DeRegisterEvents()
	{
		if(!eventsRegistered)
		{ return; }
		
		vehicleClassList.SelectedIndexChanged  -= VehicleClassChange;

		eventsRegistered = false;
	}

	//------------------------------------------------
	//override functions
	//----------------------------
	public override void Awake()
	{
		base.Awake();

		RegisterEvents();
	}

	public override void OnDestroy()
	{
		DeRegisterEvents();
		base.OnDestroy();

	}

	public override void ShowPanel ()
	{
		// A track with a custom vehicle list skips the class dropdown and fetches its vehicles
		// directly.
		if(FGameData.actualTrack.customVehicleList != null && 
		   FGameData.actualTrack.customVehicleList.Length > 0)
		{
			vehicleClassList.IsVisible = false;

			GetData();
		}
		else
		{
			UpdateVehicleClassDropdown();
		}

		base.ShowPanel();
	}

	//---------------------------------------------
	//abut class reporting GUI
	void UpdateVehicleClassDropdown()
	{
		if(!vehicleClassList.IsVisible)
		{ vehicleClassList.IsVisible = true; }
		
		string[] vClassNames = new string[FGameData.actualTrack.vehicleClasses.Length];
		
		// Shows every class when the track lists no classes or only All. For example, [All] fills
		// the dropdown with every FVehicleClass name, All included. Otherwise the track's own
		// classes are listed in order.
		bool allClasses = FGameData.actualTrack.vehicleClasses.Length < 2 &&
			(FGameData.actualTrack.vehicleClasses.Length == 0 ||
			 FGameData.actualTrack.vehicleClasses[0] == FVehicleClass.All);

		if(allClasses)
		{ 
			vClassNames = System.Enum.GetNames(typeof(FVehicleClass));
			actualVehicleClasses = new FVehicleClass[vClassNames.Length];
			
			for (int i = 0; i < vClassNames.Length; i++) 
			{
				actualVehicleClasses[i] = (FVehicleClass)System.Enum.Parse(typeof(FVehicleClass), vClassNames[i]);
			}
		}
		else
		{
			actualVehicleClasses = FGameData.actualTrack.vehicleClasses;
			
			for(int i = 0; i < FGameData.actualTrack.vehicleClasses.Length; i++)
			{ vClassNames[i] = FGameData.actualTrack.vehicleClasses[i].ToString(); }
		}
		
		vehicleClassList.Items = vClassNames;
		
		//let's fix some annoying bug
		vehicleClassList.SelectedIndex = 0;
		
	}
	
	/// <summary>
	/// Filters by the single class at the chosen dropdown index. GetData resets selectedId to 0, so
	/// the first item is shown, or nothing (-1) when the class has no vehicles.
	/// </summary>
	void VehicleClassChange(dfControl cnt, int id)
	{
		FVehicleClass[] selClass = new FVehicleClass[1];
		selClass[0] = actualVehicleClasses[id];
		GetData(selClass);
		HandleData();


		if(itemList == null || itemList.Count < 1)
		{
			selectedId = -1;
		}

		SelectedID(selectedId);
	}

	//
	//data retrieving
	//	
	public override void GetData ()
	{
		// Uses every class in actualVehicleClasses, then chooses which item to select.
		GetData(actualVehicleClasses);
		HandleData();
		FindFirstItem();	
	}
	
	/// <summary>
	/// A custom vehicle list takes priority over the track's vehicle type and class filter.
	/// </summary>
	public void GetData(FVehicleClass[] vClass)
	{
		selectedId = 0;
		
		//------------------------------
		//find data
		if(FGameData.actualTrack.customVehicleList != null && FGameData.actualTrack.customVehicleList.Length > 0)
		{
			itemList = MainController.vehicleHandler.GetVehicles(FGameData.actualTrack.customVehicleList).
				ConvertAll<FGameItemBase>(v=>(FGameItemBase)v);
		}
		else
		{
			itemList = MainController.vehicleHandler.GetVehicles(FGameData.actualTrack.vehicleType, vClass).
				ConvertAll<FGameItemBase>(v=>(FGameItemBase)v);
		}
	}
	
	public override void HandleData()
	{
		base.HandleData ();
		colorSelector.SetTarget(this.gameObject);
	}

	/// <summary>
	/// Keeps the current index when it already holds the global vehicle. With no global vehicle, it
	/// keeps the current index if that item is enabled, and otherwise picks the first enabled item.
	/// With a global vehicle, it picks the matching item. If nothing matches, selectedId is left as
	/// it is. For example, with no global vehicle, items [disabled, enabled] and selectedId 0, the
	/// result is 1.
	/// </summary>
	public void FindFirstItem()
	{
		//check within
		if(selectedId != -1 && selectedId < itemList.Count && itemList[selectedId] != null &&
		   (FVehicleInfo)itemList[selectedId] == FGameData.actualVehicle)
		{
			return;
		}

		if(FGameData.actualVehicle == null)
		{
			//check within
			if(selectedId != -1 && selectedId < itemList.Count && itemList[selectedId] != null &&
			   !itemList[selectedId].disabled)
			{
				return;
			}


			//just select the first one
			for(int i = 0; i < itemList.Count; i++)
			{
				if(!itemList[i].disabled)
				{
					selectedId = i;
					break;
				}
			}
		}
		else
		{
			//find the match, just search for the id
			for(int i = 0; i < itemList.Count; i++)
			{
				if((FVehicleInfo)itemList[i] == FGameData.actualVehicle)
				{
					selectedId = i;
					break;
				}
			}
		}
	}

	//--------------------------------
	public void SetColor(Color cl)
	{

	}

	//
	//handling info coming from the selected item
	//	
	//--------------------------------------------------------
	public override void DisplayItem (FGameItemBase item)
	{
		if(displayLock)
		{ return; }

		displayLock = true;

		base.DisplayItem (item);

		// Runs before actualVehicleInfo is replaced, so the previous vehicle's display is the one
		// unloaded.
		ClearDisplay();

		actualVehicleInfo = (FVehicleInfo)item;
		
		// The GUI stays locked until DisplayItemAsync unlocks it.
		GameController.menuGUIController.LockGUI();
		actualVehicleInfo.LoadDisplayAsync(DisplayItemAsync, MainController.vehicleHandler.resourcePath);
	}

	public void DisplayItemAsync(UnityEngine.Object obj)
	{
		actualVehicle = (GameObject)Instantiate(obj as GameObject, 
		                                    vehicleDisplayPosition.position, 
		                                    vehicleDisplayPosition.rotation); 


		FDisplayModeObject modeObject = actualVehicle.GetComponent<FDisplayModeObject>();
		FCustomColorHandlerVehicle cc = actualVehicle.GetComponent<FCustomColorHandlerVehicle>();

		if(modeObject != null)
		{ 
			modeObject.SetDisplayMode(FObjectDisplayMode.Display); 
			
			// The display mode's zoom index chooses the camera target. Negative values leave the
			// camera unchanged.
			HandleCameraVehicleZoom(modeObject.GetDisplayMode(FObjectDisplayMode.Display).displayZoom);
		}
		
		//custom colors!		

		bool customSet = FPlayerPrefs.GetBool(actualItem.name + "_cl_st", true);


		// Without a color handler on the instance, defaultColor keeps its earlier value.
		if(cc != null)
		{ 
			defaultColor = cc.defaultColor;
		}

		// The flag and the color are read under keys built from the vehicle name. Without the
		// flag, the default color is used.
		if(customSet)
		{
			chosenColor = FPlayerPrefs.GetColor(actualItem.name + "_cl_", true);
		}
		else
		{
			chosenColor = defaultColor;
		}

		MainController.localPlayer.SetColor(chosenColor);

		if(menuCubemap != null)
		{
			// Receivers are optional, so objects without the handler are skipped.
			actualVehicle.SendMessage("SetCubemap", menuCubemap, SendMessageOptions.DontRequireReceiver);
		}

		UpdateVehicleDisplay(chosenColor);
		colorSelector.SetActualColor(chosenColor);

		ActivateSubPanel(0);

		// Released only after the color and sub panel are set up, so a new selection cannot start
		// in between.
		displayLock = false;

		GameController.menuGUIController.UnLockGUI();
	
	}

	

	//camera zoom
	public void HandleCameraVehicleZoom (int id)
	{
			if(id < 0)
			{ return;}

			// menuCameraPosition is also updated, so HandleMenuCamera returns to this zoom the
			// next time the panel is shown.
			menuCameraPosition = vehicleZoomPositions[id];

			MainController.mainMenuCamera.SetTarget(vehicleZoomPositions[id]);

			cameraZoomLevel = id;
	}

	//--------------------------------------------------------
	public override void HandleNoItemDisplay ()
	{
		itemNameDisp.Text = "No vehicles";
		itemDescription.Text ="No vehicles in this category";
	}

	
	public void UpdateVehicleDisplay(Color cl)
	{
		// Stores the color and passes it both to the local player and, through an optional
		// message, to the shown vehicle.
		chosenColor = cl;
		MainController.localPlayer.SetColor(chosenColor);

		if(actualVehicle != null)
		{
			actualVehicle.SendMessage("SetMainColor", cl, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void ClearDisplay()
	{
		if(actualVehicle != null)
		{
			// Destroys the instance and then unloads the display resource of the vehicle that
			// produced it.
			Destroy(actualVehicle);
			actualVehicleInfo.UnloadDisplay();
		}

	}

	//---------------------------------
	//data output
	//---------------------------------
	public override void NextOk ()
	{
		// Saves only when the chosen color differs from the vehicle's default.
		if(chosenColor != defaultColor)
		{
			SaveVehicleColor();
		}
	}

	public virtual void SaveVehicleColor()
	{
		// Writes the flag and the color under the same name-based keys that DisplayItemAsync
		// reads.
		FPlayerPrefs.SetBool(actualItem.name + "_cl_st", true, true, LorsaVex.GameDatumMergeCondition.Always);
		FPlayerPrefs.SetColor(actualItem.name + "_cl_", chosenColor, true);
	}
}
