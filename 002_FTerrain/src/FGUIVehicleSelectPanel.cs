/*
 * Runs the vehicle selection panel. ShowSubPanel fills a class dropdown from the current track, or
 * from every vehicle class when no track is set. Each dropdown change filters the vehicle list
 * through MainController.vehicleHandler, and UpdateGUI places a preview of the highlighted vehicle
 * under vehicleHolder. ProcessSelection stores the choice in FGameData in menus; during a scenario
 * it respawns the local player in the new vehicle, either at once or after a confirmation window.
 * actualVehicleClasses must stay index-aligned with the dropdown items, because the dropdown index
 * is used to read it.
 */
using UnityEngine;
using System.Linq;

public class FGUIVehicleSelectPanel: FGUISubPanelSelectableData{

	public FVehicleType[] vehicleType;
	public Cubemap defaultCubemap;
	/// <summary>
	/// Local scale given to each instantiated preview, replacing the prefab's own scale.
	/// </summary>
	public Vector3 displayScale;
	public FVehicleClass[] actualVehicleClasses;
	public Transform vehicleHolder;
	public dfScrollPanel descriptionScrollPanel;
	public FGUIColorSelectorPanel fGUIColorSelectorPanel;
	public bool registerToMegaPoolGrid = false;
	/// <summary>
	/// After instantiation, preview objects on toReplaceLayer are moved to this layer.
	/// </summary>
	public string displayLayer="GUI3D";
	public string toReplaceLayer="Player";
	public bool colorSetupEnable=true;
	public dfPanel lockedPanelGUI;

	/// <summary>
	/// While a networked game is running, the locked overlay is shown on top. If no overlay is
	/// assigned, the method returns before any list or base panel is shown. Outside a running game
	/// the overlay is hidden.
	/// </summary>
	public override void ShowSubPanel (){
		if(FNetwork.Running && GameController.gameMode && GameController.gameMode.gameStarted){
			if(lockedPanelGUI){
				lockedPanelGUI.IsVisible=true;
			}else{
				Debug.LogError("Vehicle select panet should not be visible, but no locked panel gui has been assigned, hiding via code.",gameObject);
				return;
			}
		}else{
			if(lockedPanelGUI){
				lockedPanelGUI.IsVisible=false;
			}
		}
				string[] stringArray=null;

				if(FGameData.actualTrack==null){
					// GetNames orders names by underlying value and each name is parsed back, so
					// actualVehicleClasses[i] is the class of dropdown entry i. In this branch
					// vehicleType keeps its inspector value.
					stringArray=System.Enum.GetNames(typeof(FVehicleClass));
					actualVehicleClasses=new FVehicleClass[stringArray.Length];
					for(int i=0;i<stringArray.Length;i++){
						actualVehicleClasses[i]=(FVehicleClass)(int)System.Enum.Parse(typeof(FVehicleClass),stringArray[i]);
					}
					dropDownItems=stringArray;
					UpdateDropDown(dropDownItems);
					DropDownSelectionChange(null,0);

				}else{
					stringArray=new string[FGameData.actualTrack.vehicleClasses.Length];

					vehicleType=FGameData.actualTrack.vehicleType;

					// A custom vehicle list on the track replaces class filtering: the dropdown is
					// hidden and exactly those vehicles are listed.
					if(FGameData.actualTrack.customVehicleList!=null && FGameData.actualTrack.customVehicleList.Length>0){
						UpdateDropDown(null);
						this.UpdateMainItems(MainController.vehicleHandler.GetVehicles(FGameData.actualTrack.customVehicleList).Cast<FGameItemBase>().ToList());

					}else{

						// No classes, or a single All entry, means every class is offered; for
						// example, a track with {All} gets the full enum in the dropdown.
						if(FGameData.actualTrack.vehicleClasses.Length<2 && ((FGameData.actualTrack.vehicleClasses.Length==0)||(FGameData.actualTrack.vehicleClasses[0]==FVehicleClass.All))){
							stringArray=System.Enum.GetNames(typeof(FVehicleClass));
							actualVehicleClasses=new FVehicleClass[stringArray.Length];
							for(int i=0;i<stringArray.Length;i++){
								actualVehicleClasses[i]=(FVehicleClass)(int)System.Enum.Parse(typeof(FVehicleClass),stringArray[i]);
							}
						}else{

							actualVehicleClasses=FGameData.actualTrack.vehicleClasses;

							for(int i=0;i<FGameData.actualTrack.vehicleClasses.Length;i++){
								stringArray[i]=FGameData.actualTrack.vehicleClasses[i].ToString();
							}
						}

						dropDownItems=stringArray;
						UpdateDropDown(dropDownItems);
						// Selecting index 0 fills the list with the first class's vehicles before
						// the base panel is shown.
						DropDownSelectionChange(null,0);
					}
				}
				base.ShowSubPanel();

	}

	public override void HideSubPanel(){
		base.HideSubPanel();

	}

	/// <summary>
	/// The dropdown index picks one class from actualVehicleClasses. For example, classes {A, B}
	/// and id 1 list only B vehicles of the allowed vehicleType. With no classes the list is left
	/// as it was.
	/// </summary>
	public override void DropDownSelectionChange (dfControl cnt,int id){

				FVehicleClass[] actualClass=new FVehicleClass[1];
			
				if(actualVehicleClasses.Length>0){
					actualClass[0]=actualVehicleClasses[id];
					UpdateAvailable(actualClass);
				}




	}
	
	
		/// <summary>
		/// Null or empty items hide the dropdown; otherwise the items replace the old ones and the
		/// selection resets to the first.
		/// </summary>
		public void UpdateDropDown(string[] itms){
			if(mainDropdown!=null){
				if(itms==null || itms.Length==0){
					mainDropdown.IsVisible=false;
				}else{
					mainDropdown.IsVisible=true;
					mainDropdown.Items=itms;
					mainDropdown.SelectedIndex=0;
				}
			}

		}

		public void UpdateAvailable(FVehicleClass[] vehicleClasses){

			this.UpdateMainItems(MainController.vehicleHandler.GetVehicles(vehicleType,vehicleClasses).Cast<FGameItemBase>().ToList());
			
		}

		/// <summary>
		/// Finds the player's current vehicle in mainItems by reference. playerItemId stays -1 when
		/// the vehicle is absent or none is set, and with repeated entries the last match wins.
		/// </summary>
		public override void HandlePlayerOriginalSelection (){
			base.HandlePlayerOriginalSelection ();
			this.playerItemId=-1;
			if(FGameData.actualVehicle==null){
				return;
			};

			actualPlayerMainItem=FGameData.actualVehicle;



			for(int i=0;i<mainItems.Count;i++){

				if(mainItems[i]==actualPlayerMainItem){
					selectedMainItemId=i;
					this.playerItemId=i;
				}
			}

	}

	public override void ClearDisplay(){
		base.ClearDisplay();

		if(actualItem!=null){
			actualItem.UnloadDisplay();
		}
		// Asks Unity to free assets that are no longer referenced once the preview is released.
		Resources.UnloadUnusedAssets();
	}

	public override void UpdateGUI(){
		base.UpdateGUI();



		// Builds the preview in order: spawn under vehicleHolder, switch to display mode, send the
		// cubemap and setup messages, relayer, rescale, then color it. DontRequireReceiver lets
		// prefabs without those handlers pass silently.
		if(actualItem!=null){
			actualMainItemDisplay=(GameObject)Instantiate(actualItem.LoadDisplay(MainController.vehicleHandler.resourcePath),vehicleHolder.position,vehicleHolder.rotation);
			actualMainItemDisplay.transform.parent=vehicleHolder;

			FDisplayModeObject dMO=actualMainItemDisplay.GetComponent<FDisplayModeObject>();
			if(dMO!=null){
				dMO.SetDisplayMode(FObjectDisplayMode.Display);
			}

			if(defaultCubemap!=null){
				actualMainItemDisplay.SendMessage("SetCubemap",defaultCubemap,SendMessageOptions.DontRequireReceiver);
			}


			actualMainItemDisplay.SendMessage("SetupDisplay",true,SendMessageOptions.DontRequireReceiver);

			//Replace layer
			Transform[] transforms=actualMainItemDisplay.GetComponentsInChildren<Transform>();
			if(transforms!=null){
				for(int i=0;i<transforms.Length;i++){
					// NameToLayer returns -1 for an unknown name, and no object layer is -1, so a
					// missing toReplaceLayer leaves every layer unchanged.
					if(transforms[i].gameObject.layer==LayerMask.NameToLayer(toReplaceLayer)){
						transforms[i].gameObject.layer=LayerMask.NameToLayer(displayLayer);
					}

				}
			}
			actualMainItemDisplay.transform.localScale=displayScale;

			// The per-vehicle flag, which defaults to true, picks the saved color stored under the
			// vehicle's name. When the flag is false, the prefab's color handler supplies its
			// default color.
			if(FPlayerPrefs.GetBool(actualItem.name+"_cl_st",true)){
				UpdateVehicleDisplay(FPlayerPrefs.GetColor(actualItem.name+"_cl_",true));
				} else {
				FCustomColorHandlerVehicle cc=actualMainItemDisplay.GetComponent<FCustomColorHandlerVehicle>();
				UpdateVehicleDisplay(cc.defaultColor);
			}
			
			
			// The local player's chosen color is applied after the stored or default one.
			UpdateVehicleDisplay(MainController.localPlayer.chosenColor);
			
		}
		if(descriptionScrollPanel!=null){
			descriptionScrollPanel.ScrollToTop();
		}



	}

	/// <summary>
	/// Without scenario settings the choice is only stored in FGameData. In a scenario the player
	/// is respawned, at once if switching is allowed, otherwise after the accept window calls
	/// SelectionCallback.
	/// </summary>
	public override void ProcessSelection (){
		if(MainController.scenarioSettings==null){
			FGameData.SetVehicle(actualItem);
			return;
		}

		if(MainController.scenarioSettings.allowVehicleSwitch){
			base.ProcessSelection();
			LoadVehicle();

		}else{
			MainController.persistantGUI.ShowAcceptWindow(new FGUIWindowDelegate(SelectionCallback),"Re-Load game mode ?","Changing vehicle will cause game mode to re-start. Proceed ?",false,null);
		}
	}

	/// <summary>
	/// Result 1 accepts and loads the vehicle; 0 and any other value change nothing.
	/// </summary>
	public void SelectionCallback(int s){
		switch(s){
		case 0:
			break;
		case 1:
			base.ProcessSelection();
			LoadVehicle();
			break;

		}

	}

	/// <summary>
	/// Steps run in order: the resource is replaced and the current vehicle cleared, the start
	/// position adjusted, then the player is set up and spawned. The settings panel closes last.
	/// </summary>
	public void LoadVehicle(){
		GameController.gameMode.localGMPlayer.vehicleRes=actualItem as FVehicleInfo;
		GameController.gameMode.localGMPlayer.vehicle=null;
		// A helicopter whose home does not take it starts on the level's helipad, as at a round's start.
		FVehicleHome home=GameController.gameMode.localGMPlayer.startPosition;
		if(home!=null && !home.CheckVehicle(FVehicleType.Heli) && GameController.gameMode.localGMPlayer.vehicleRes.vehicleType==FVehicleType.Heli && !string.IsNullOrEmpty(MainController.scenarioSettings.startingHeliPad)){
			GameController.gameMode.localGMPlayer.SetStartPosition(MainController.scenarioSettings.startingHeliPad);
		}
		GameController.gameMode.localGMPlayer.Setup(GameController.gameMode.localGMPlayer.coldFusionMode);
		GameController.gameMode.SpawnPlayer(GameController.localPlayer,false);
		MainController.persistantGUI.HideGeneralSettingsPanel();
	}

	/// <summary>
	/// Stores the color on the local player and, if a preview exists, tints it through
	/// SetMainColor.
	/// </summary>
	public void UpdateVehicleDisplay(Color color){
		MainController.localPlayer.SetColor(color);




		if(actualMainItemDisplay!=null){
			actualMainItemDisplay.SendMessage("SetMainColor",color,SendMessageOptions.DontRequireReceiver);
		}
	}
}
