using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
///  Main script of the RC game mode panel
/// </summary>
public class FGameGUIControllerRC : FGameGUIController
{
	public bool rotateWithGameCamera;           /// Rotate the GUI camera so that it always match the photo camera rotation
	public bool updateStatuses;

    public FStatusDisplay batteryStatusDisplay;
    public FStatusDisplay healthStatusDisplay;
    public FStatusDisplay signalStatusDisplay;
    public FStatusDisplay scoreDisplay;

	public FGUINavigationArrow navArrow;

	public FGUIComicBubbleController comicBubble;
	public FGUIMessageConsole console;
	public FGUIGameEndPanel gameEndPanel;
	public FGUIMissionPanel missionInfo;

	public FGUI_BlackOverlay blackFade;
	public FGUI_BlackOverlay whiteFade;
	
	public FRCControlModeHandler controlModeHandler;

	public FGUIAddonButtonManager[] addonManagers;

	public FGUITopBarHandler topBar;
	public FGUITimer timer;
	public FGUICoinsDisplay coinDisplay;

	public FGUIInGameSetupPanel inGameSetup;
	public FGUIPauseMenu pauseMenu;
	public FGUI_BlackOverlay blackOverlay;

	public FGUIDeviceJoystickSettings joystickSettings;
	public FGUIBasePanel gameGUIMainPanel;
	public FGUIBasePanel missionGUIMainPanel;

	public FGUISpeedDisplay speedDisplay;
	public FGUIHeightDisplay heightDisplay;
	public FGUILedBarIndicator heightLimitDisplay;

	public bool canDisplayAddonButtons = true;

	public GUIStatus currentGUIStatus = GUIStatus.None;

	/// GUI Controller status
    public enum GUIStatus
    {
        PausePanel,
        GameGUI,
        Loading,
        Other,
		None,
    }

    public void SetGUIStatus(GUIStatus st)
    {
        // Setting the same status again raises no change event.
        if (st != this.currentGUIStatus)
        {
            currentGUIStatus = st;
			if(onGameGUIStatusChange != null){onGameGUIStatusChange(currentGUIStatus);}
        }
    }

    private FGameGUISettings actualSettings;

	
	public bool debugGUI;	// Debug GUI display
	FDebugGUITicket debugGUIDelegate;

	bool hiddenStatus;									// Keep track of the actual "GUI Status"

	FInputChannel hideGUIInputCH;						// Hide GUI input channel

	public GameObject playerNamePrototype;
	public TextMesh[] playersNameDisplay;				// Array of players name above bot vehicle

	public Material[] cubeMapMaterials;

	public FGUIRaceLiveRanking liveRanking;				// Race live ranking handler

	public FGUILedBarIndicator rpmsLedBar;				// RPM display

	public FGUICameraMap camera_map;					// Main Game GUI Map

	public FGUIStatusBar statusBar;						// Internal game GUI status bar

	public FGUIAddonDisplay addonDisplay;				// Addon Vehicle Displa

	public FGUITeamTicketsDisplay teamTicketsDisplay;   // Team tickets display

	public dfControl cameraButton;						// Camera change button

	public Cubemap actualCubemap;

	public FGUIVehicle_CHButtonInfos chButtonsVehicle;	// Vehicle owning the channel buttons
	public FGUIButton[] channelButtons;					// Channel buttons

	public FGUIGeneralLoadingPanel generalLoadingPanel;	// General loading panel

	public event System.Action<bool> onGameGUIToggle;
	public event System.Action<bool> onMissionGUIToggle;
	public bool pauseGUIStatus;//True if paused
	public bool gameGUIStatus;

	public bool addonTriggerOnRight;	// If true the addon fire button will be positioned on the right

	public bool doubleFireTriggerButton;

	public FGUIBasePanel outOfScenarioWarningPanel;			// Out of scenario warning panel
	public float outOfScenarioTimeLimit = 5f;				// Time to wait before destroying the player
	float outOfScenarioTimeOutTime = 0;						// Absolute time for destroying the player
	bool outOfScenario;
	public dfControl vehicleResetButton;					// Button for resetting vehicle

	public bool gameModeHasMap; // GameMode has map Controll for Out of scenario area

	int msgCnt;

	/// <summary>
	/// Setup the channel buttons with the given descriptions
	/// </summary>
	/// <param name="cnt">Vehicle channel buttons infos.</param>
	/// <param name="descriptions">Descriptions.</param>
	public virtual void SetupChannelButtons(FGUIVehicle_CHButtonInfos cnt, string[] descriptions)
	{
		// The vehicle is recorded as owner even when there are no channel buttons, so a later
		// RemoveChannelButtons from it is still matched.
		chButtonsVehicle = cnt;

		if(channelButtons != null)
		{
			for (int i = 0; i < channelButtons.Length; i++)
			{
				// Buttons beyond the end of the descriptions, or with an empty description, are
				// hidden. Descriptions must not be null while channel buttons exist.
				if(i < descriptions.Length && !string.IsNullOrEmpty(descriptions[i]))
				{
					channelButtons[i].gameObject.SetActive(true);
					channelButtons[i].Text = descriptions[i];
				}else
				{
					channelButtons[i].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Hide the channel buttons of the given vehicle
	/// </summary>
	/// <param name="cnt">Vehicle channel buttons infos.</param>
	public void RemoveChannelButtons(FGUIVehicle_CHButtonInfos cnt)
	{
		// Only the vehicle that last set up the buttons can hide them; calls from any other
		// vehicle are ignored.
		if(cnt == chButtonsVehicle && channelButtons != null)
		{
			for (int i = 0; i < channelButtons.Length; i++)
			{
				channelButtons[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Register the debug GUI space
	/// </summary>
	public void DebugGUISetup()
	{
		debugGUIDelegate = new FDebugGUITicket();
		debugGUIDelegate.name = "Game GUI : " + name;
		debugGUIDelegate.onGUIDelegate = COnGUI;
		debugGUIDelegate.type = FDebugGUITicketType.FixedOn;
		debugGUIDelegate.active = true;

		if(GameController.debugGUIController != null)
			GameController.debugGUIController.RegisterDebugSpace(debugGUIDelegate);
	}

	public void LoadMainMenu()
	{
		Debug.LogWarning("LoadMenu Disabled for multiplayer beta");
		MainController.LoadMainMenu();
	}

	/// <summary>
	/// Toggle the navigation arrow
	/// </summary>
	/// <param name="st">St.</param>
	public void NavArrow(bool st)
	{
		if(navArrow != null)
			navArrow.active = st;
	}

	/// <summary>
	/// Toggle camera button
	/// </summary>
	/// <param name="st">St.</param>
	public virtual void ToggleCameraButton(bool st)
	{
		if(cameraButton != null)
		{
			cameraButton.IsVisible = st;
		}
	}

	/// <summary>
	/// Setup the GUI with the specific configuration
	/// </summary>
	/// <param name="settings">Settings.</param>
	public virtual void SetupWithConfig(FGameGUISettings settings)
	{
		// The settings are kept because the navigation arrow state is read from the stored copy.
		actualSettings = settings;

		// Game modes without a map also lose the map display here.
		gameModeHasMap = settings.hasMap;

		// Toggle Camera map
		ToggleMap(gameModeHasMap);

		// Nav arrow toggle
		if(navArrow != null)
			navArrow.showTargetsGUI = settings.targetsDisplay;

		// Set Nav arrow
		NavArrow(actualSettings.navArrow);

	}

	public override bool RegisterEvents ()
	{

		// Subscriptions happen only when the base class registration succeeds. Each one must have
		// a matching removal in DeRegisterEvents.
		if(base.RegisterEvents ())
		{
			// Base vehicle notifications
			GameController.onVehicleAtBase += VehicleAtBase;
			GameController.onVehicleLeftBase += VehicleLeftBase;
			// RC camera change event
			GameController.onCameraChange += GameCameraChange;
			// On pre game mode start
			GameController.onPreGameModeStart += OnPreGameModeStart;

			hideGUIInputCH = MainController.inputController.GetInput(InputId.HideGUI);
			// The hide GUI input may be missing; the GUI then simply has no hide shortcut.
			if(hideGUIInputCH != null)hideGUIInputCH.onInput += OnHideGUIInput;

			return true;
		}

		return false;
		
		
	}
	
	public override bool DeRegisterEvents ()
	{
		
		// Handlers are removed only if the base deregistration succeeds, mirroring RegisterEvents.
		if(base.DeRegisterEvents ())
		{
			// Base vehicle notifications
			GameController.onVehicleAtBase -= VehicleAtBase;
			GameController.onVehicleLeftBase -= VehicleLeftBase;
			// RC camera change event
			GameController.onCameraChange -= GameCameraChange;
			// On pre game mode start
			GameController.onPreGameModeStart -= OnPreGameModeStart;

			// Events
			if(hideGUIInputCH != null)hideGUIInputCH.onInput -= OnHideGUIInput;

			Debug.Log("FGameGUIControllerRC  DeregisterEvents correctly called");
			
			return true;
		}

		Debug.Log("FGameGUIControllerRC  Failed to deregister events");
		
		return false;
		
	}

	public System.Action<bool> onPauseGUI;		// On Pause GUI on/off event
	public System.Action<bool> onGameGUIToggleHide;	// Event occurring on game GUI toggling
	public System.Action<GUIStatus> onGameGUIStatusChange;// GUI Status change events


	public override void Awake ()
	{
		// Call the super class awake
		base.Awake ();
		
		// Set the static script pointer
		GameController.sceneGUIController = this;
		
		if(dfManager != null)
			dfManager.UIScale = MainController.guiScale;
		
	}

	public override void Start ()
	{
		base.Start ();
		
		// Setup a cubemap-handler to handle CubeMaps
		SetCubemapHandlerToCamera();
	}

	/// <summary>
	/// Toggles the game GUI map
	/// </summary>
	/// <param name="st">St.</param>
	public void ToggleMap (bool st)
	{
		if(camera_map != null)
			camera_map.ToggleMap(st);
	}

	/// <summary>
	/// Sets the GUI map screen position
	/// </summary>
	/// <param name="pos">viewport pos [0f , 1f]</param>
	/// <param name="size">Size [0f,0f - 1f,1f]</param>
	public void SetMapScreenPosition(Vector2 pos, Vector2 size)
	{
		if(camera_map != null)
			camera_map.SetScreenPosition(pos, size);
	}

	public void SetMapTargetPlayer(FPlayer pl)
	{
		if(camera_map != null)
			camera_map.SetPlayer(pl);
	}

	public void UpdateCubemap (Cubemap cube)
	{
		actualCubemap = cube;
		
		if (cubeMapMaterials != null)
		{
			for (int i = 0; i < cubeMapMaterials.Length; i++)
			{
				if (cubeMapMaterials[i] != null)
				{
					cubeMapMaterials[i].SetTexture("_Cube", cube);
				}
			}
		}
	}

	/// <summary>
	/// Gets the actual cubemap.
	/// </summary>
	/// <returns>The actual cubemap.</returns>
	public Cubemap GetActualCubemap()
	{
		return actualCubemap;
	}


	public void SetCubemapHandlerToCamera()
	{
	}
	
	/// <summary>
	/// Triggered when GameMode call Camera Change() function
	/// </summary>
	/// <param name="id">Camera Id</param>
	public void GameCameraChange(int id)
	{
		
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public override void Update()
	{
		base.Update ();
		
		if(rotateWithGameCamera)
		{
			if(GameController.actualCameraTransform != null && gui3DCamera != null)
			{
				// The GUI camera copies the game camera rotation every frame, so 3D GUI elements
				// keep facing the same way as the view.
				gui3DCamera.transform.rotation = GameController.actualCameraTransform.rotation;
			}
		}
	}

	public override void OnDestroy ()
	{
        Debug.Log("FGameGUIControllerRC OnDestroy()");

        // Clear event delegates
        onPauseGUI = null;
		onGameGUIToggleHide = null;
		onGameGUIToggle = null;
		onMissionGUIToggle = null;
		onGameGUIStatusChange = null;

		
		base.OnDestroy ();
		
        // The static pointer is cleared only if it still points here, so a controller that has
        // already replaced this one stays registered.
        if (GameController.sceneGUIController == this)
        {
            GameController.sceneGUIController = null;
        }
		
	}

	/// <summary>
	/// Raises the pre game mode start event.
	/// </summary>
	void OnPreGameModeStart ()
	{
		SetupPlayerNames ();
	}
	
	/// <summary>
	/// Setups the player names.
	/// </summary>
	void SetupPlayerNames ()
	{
		if (GameController.players != null && GameController.players.Count > 0)
		{
			
			
			
		}
	}
	


	public void ToggleHideGUI(bool st)
	{
		hiddenStatus = st;
		if(Debug.isDebugBuild)Debug.LogError("ToggleHideGUI ("+st+")");
		// When showing, the panel is shown before the map; when hiding, the map is hidden before
		// the panel.
		if(!hiddenStatus)
		{
			gameGUIMainPanel.ShowPanel();
			ToggleMap(GameController.sceneController.mapMode != FGameMapMode.None);
		}else
		{
			ToggleMap(false);
			gameGUIMainPanel.HidePanel();
		}

		// GUI Status change event
		if(onGameGUIToggleHide != null)onGameGUIToggleHide(hiddenStatus);
	}

	public void OnHideGUIInput (float vl)
	{
		// Only positive input values toggle; zero and negative values, such as a release, are
		// ignored.
		if(vl > 0) ToggleHideGUI_b ();
	}
	public void ToggleHideGUI_b()
	{
		// The flag is flipped here and then assigned again by ToggleHideGUI with the same value,
		// so the result is a single toggle.
		hiddenStatus = !hiddenStatus;
		ToggleHideGUI(hiddenStatus);
		if(hiddenStatus)
		{
			// The hint appears only when the GUI has just been hidden.
			comicBubble.ShowBubble("Tap the top left corner to show the game GUI again", string.Empty, 3, null);
		}
	}
	



	/// <summary>
	/// Controls the general black overlay
	/// </summary>
	/// <param name="st"></param>
	public void ToggleBlackOverlay(bool st)
	{
		if(blackOverlay != null)
		{
			if(st)
				blackOverlay.Show();
			else
				blackOverlay.Hide();
		}
	}

	public virtual void ShowStartPanel()
	{
		if (pauseMenu != null)
		{
			pauseMenu.ShowGameModeStartPanel();
		}
		
		// Hide all game gui panels
		ToggleGameGUI(false);
	}

	bool cachedGameGUIStatus;

	/// <summary>
	/// Pause Game GUI
	/// </summary>
	/// <param name="st"></param>
	public void Pause(bool st)
    {
		// Logs the value cached by the previous pause, before this call updates it.
		Debug.Log("Pause cachedGameGUIStatus = " + cachedGameGUIStatus);

		if (pauseMenu != null)
        {
			if (st)
			{
				// The game GUI visibility is remembered at pause time, so unpausing shows it again
				// only if it was visible before the pause.
				cachedGameGUIStatus = gameGUIMainPanel.isVisible;
				if (cachedGameGUIStatus)
				{
					gameGUIMainPanel.HidePanel();
				}

				pauseMenu.ShowPanel();
			}
			else
			{
				pauseMenu.HidePanel();
                
                // Show Game GUIs again
				if (cachedGameGUIStatus)
				{
					ToggleGameGUI(true);
				}

            }
            
        }

		// On Pause GUI
        OnPauseGUI(st); 
	}

	public bool pauseGUIShown;

	public void OnPauseGUI (bool st)
	{
		if(st != pauseGUIStatus)
		{
			pauseGUIStatus = st;
		}

		// Game GUI Pause Event
		if(onPauseGUI != null)onPauseGUI(pauseGUIStatus);

		// Sounds are the inverse of pause: player sounds and both engine layers go silent while
		// paused and come back on resume.
		HandleSound(!st);

	}

	public void PauseButton()
	{
		GameController.sceneController.OnPauseInput(1);
	}
	
	/// <summary>
	/// Sets up the status bar.
	/// </summary>
	/// <param name="itms">Items.</param>
	public void SetupStatusBar(FGUIStatusDisplayType[] itms)
	{
		if(statusBar != null)
		{
			statusBar.Setup(itms);
		}
	}

	
	/// <summary>
	/// Updates the status.
	/// </summary>
	/// <param name="displayId">Display id.</param>
	/// <param name="vl">V.</param>
    public void UpdateStatus(FGUIStatusDisplayType displayId, float vl)
    {
		// While updateStatuses is false every status value is dropped, not queued.
		if(!updateStatuses)return;

        switch (displayId)
        {
            case FGUIStatusDisplayType.Battery:
                if (batteryStatusDisplay != null)
                {
                    batteryStatusDisplay.UpdateStatus(vl);
                }
                break;
            case FGUIStatusDisplayType.Health:
                if (healthStatusDisplay != null)
                {
                   healthStatusDisplay.UpdateStatus(vl);
                }
                break;
            case FGUIStatusDisplayType.Signal:
                if (signalStatusDisplay != null)
                {
                   signalStatusDisplay.UpdateStatus(vl);
                }
                break;
			case FGUIStatusDisplayType.Speed:
				if(speedDisplay != null)
				{
					speedDisplay.UpdateSpeed(vl);

				}
				break;
			case FGUIStatusDisplayType.AirSpeed:
				if(speedDisplay != null)
				{
					speedDisplay.UpdateAirspeed(vl);
					
				}
				break;

			case FGUIStatusDisplayType.RPMS:
				if(rpmsLedBar != null)
				{
					rpmsLedBar.UpdateStatus(vl);
				}
				break;

			case FGUIStatusDisplayType.HeightLimit:
				if(heightLimitDisplay != null)
				{
					heightLimitDisplay.UpdateStatus(vl);
				}
				break;

			case FGUIStatusDisplayType.SeaHeight:
				if(heightDisplay != null)
				{
					heightDisplay.UpdateSeaHeight(vl);
				}
				break;
			
			case FGUIStatusDisplayType.GroundHeight:
				if(heightDisplay != null)
				{
					heightDisplay.UpdateGroundHeight(vl);
				}
				break;

            case FGUIStatusDisplayType.Score:
                if (scoreDisplay != null)
                {
                    // The score is shown as the float's default text, so 12 shows as "12" and 12.5
                    // as "12.5".
                    scoreDisplay.UpdateText("" + vl);
                }
                break;



            default:
                break;
        }
        
    }
	
	public void SetControlMode(FRCControlMode mode)
	{
        // Null Check for possible clean-up issues
		if(controlModeHandler != null)
		{
			controlModeHandler.SetControlMode(mode);
		}
	}
	

	/// <summary>
	/// Setup Addon Buttons
	/// </summary>
	/// <param name="addons"></param>
	public void AddonSetup(FVehicleAddon[] addons)
	{

	}

	/// <summary>
	/// Toggle the Addon control buttons
	/// </summary>
	/// <param name="status"></param>
	public void ToggleAddonButtons(bool status)
	{
		if(addonManagers != null)
		{
			for (int i = 0; i < addonManagers.Length; i++) 
			{
				if(addonManagers[i] != null)
				{
					addonManagers[i].Toggle(status);
				}
			}
		}

	}
	
	/// <summary>
	/// Resets the vehicle.
	/// </summary>
	public void ResetVehicle()
	{
		// Requires a local player; a reset request without a vehicle is ignored.
		if(GameController.localPlayer.actualVehicle == null)return;

		GameController.sceneController.OnVehicleResetInput(1);

	}

	public void UpdateMessageConsole (string str)
	{
		console.Print(str);
	}
	

	public void PrintDynamicMessage (string str, bool move)
	{
		console.PrintDynamicMessage(str, move);
	}

	public void PrintDynamicMessage (string str, bool move, string soundClip)
	{
		console.PrintDynamicMessage(str , move, soundClip);
	}

	public void PrintDynamicMessage (string str)
	{
		console.PrintDynamicMessage(str , true);
	}

	public void PrintDynamicMessage (Vector3 viewportPos, string str, float time, bool move, bool sound, Color32 color)
	{
		console.PrintDynamicMessage(viewportPos, str , time, move, sound, color);
	}

	
	/// <summary>
	/// Event for game mode vehicles base notification
	/// </summary>
	/// <param name="home"></param>
	/// <param name="vc"></param>
	public virtual void VehicleAtBase(FVehicleHome home, VehicleController vc)
	{
		if(vc != null && vc.player.isLocal)
		{
		}
	}
	
	public virtual void VehicleLeftBase(FVehicleHome home, VehicleController vc)
	{
		if(vc != null && vc.player != null && vc.player.isLocal)
		{
		}
	}

	/// <summary>
	/// Cross fade to white
	/// </summary>
	/// <param name="time"></param>
	/// <param name="whiteTime"></param>
	public void CrossFadeWhite(float time, float whiteTime)
	{
		StartCoroutine(whiteFade.FastCrossFade(time, whiteTime));
	}

	public void CrossFadeBlack(float time, float whiteTime)
	{
		StartCoroutine(blackFade.FastCrossFade(time, whiteTime));
	}


	/// <summary>
	/// Toggles the game GUI.
	/// </summary>
	/// <param name="st">St.</param>
	public void ToggleGameGUI(bool st)
	{
		if(Debug.isDebugBuild)Debug.Log("ToggleHideGUI ("+st+")");
		
		// The event and the stored status follow the requested state, whether or not the panel
		// changed.
		gameGUIMainPanel.Toggle(st);

		if(onGameGUIToggle != null)
			onGameGUIToggle(st);


		gameGUIStatus = st;
	}

	/// <summary>
	/// Handles the sound.
	/// </summary>
	/// <param name="st">St.</param>
	public void HandleSound (bool st)
	{
		if (st == false)
		{
			FMainAudioController.TogglePlayerSounds(false);
			FMainAudioController.ToggleLayer(FAudioLayer.Engines, false);
			FMainAudioController.ToggleLayer(FAudioLayer.AiEngines, false);
		} else
		{
			FMainAudioController.TogglePlayerSounds(true);
			FMainAudioController.ToggleLayer(FAudioLayer.Engines, true);
			FMainAudioController.ToggleLayer(FAudioLayer.AiEngines, true);
		}
	}
	
	/// <summary>
	/// Shows the mission info.
	/// </summary>
	public void ShowMissionInfo ()
	{
		missionInfo.ShowInfos();
	}
	

	public void ShowMissionGUI()
	{
		ToggleMissionGUI(true);
	}

	public void ToggleMissionGUI(bool st)
	{
		missionGUIMainPanel.Toggle(st);
	}

	/// <summary>
	/// Handle the player out of scenario event
	/// </summary>
	/// <param name="txt"></param>
	public void PlayerOutOfScenario(string txt = null)
	{

		// Out-of-scenario reports are ignored when there is no game mode, before the game has
		// started and after it has ended.
		if(GameController.gameMode == null || GameController.gameMode.gameStarted == false || GameController.gameMode.gameEnded)return;

		// Repeated out-of-scenario reports while already outside neither restart the countdown nor
		// start a second coroutine; only the first report after being back inside does.
		if(!outOfScenario)
		{
			// The deadline is stored as absolute game time, so with Time.time at 12 and the
			// default 5 second limit the player is destroyed once Time.time reaches 17.
			outOfScenarioTimeOutTime = Time.time + outOfScenarioTimeLimit;
			outOfScenario = true;
			StartCoroutine(PlayerOutOfScenarioCO(txt));
		}

	}
	
	public IEnumerator PlayerOutOfScenarioCO(string txt = null)
	{
		if(!string.IsNullOrEmpty(txt))
		{
			(outOfScenarioWarningPanel as FGUIOUtOfScenarioScreen).ShowPanel(txt);
		}else
		{
			outOfScenarioWarningPanel.ShowPanel();
		}
		
		// Ticking of the time
		while(Time.time < outOfScenarioTimeOutTime && outOfScenario)
		{
			yield return null;
		}
		
		// The flag is checked again because the player may have come back during the last frame of
		// the wait; only a player still outside is faded out and killed.
		if(outOfScenario == true)
		{
			// Fade and destroy player
			GameController.sceneGUIController.CrossFadeBlack(0.5f, 0.1f);
			
			// Wait for callback
			yield return StartCoroutine(FTools.FWaitForSeconds(0.25f));


			// Destroy after the fade
			if (GameController.gameMode != null)
			{
				// The local player is the one reported dead, whatever vehicle triggered the
				// warning.
				GameController.gameMode.PlayerDead(GameController.localPlayer);
			}
		}
		
	}

	/// <summary>
	/// Signal this object that the player is in  the scenario area
	/// </summary>
	public void PlayerBackInScenario()
	{
		// Clearing the flag first lets the running countdown loop exit on its next frame.
		outOfScenario = false;
        
        // Wait a bit and check again if the PlayerOutOfScenario is not triggering again immediately
        Invoke("OutOfScenarioCheck", 1f);
        
        // Hide Panel
        outOfScenarioWarningPanel.HidePanel();
    }
    
    /// <summary>
    /// Runs one second after the player comes back. If they are still inside, the countdown is
    /// stopped; if a new out-of-scenario report has set the flag again, the warning panel is shown
    /// again.
    /// </summary>
    public void OutOfScenarioCheck()
    {
        if (!outOfScenario)
        {
            StopCoroutine("PlayerOutOfScenarioCO");
        }
        else
        {
            outOfScenarioWarningPanel.ShowPanel();
        }
    }


	/// <summary>
	/// Vehicles the reset button status.
	/// </summary>
	/// <param name="st">St.</param>
	public void VehicleResetButton(bool st)
	{
		if(vehicleResetButton != null)
		{
			vehicleResetButton.IsVisible = st;
		}
	}


	/// <summary>
	/// Debug, on_draw funcion
	/// </summary>
	public void COnGUI()
	{
		// Draws nothing unless debugGUI is set, even when the debug space is registered.
		if(debugGUI == false)return;

		if(GameController.localPlayer != null)
		{
			if(GUILayout.Button("Reset Vehicle"))
			{
				if(GameController.localPlayer.actualVehicle != null)
				{
					ResetVehicle();
				}
			}


		}

		// Difficulty
		GUILayout.Label("Difficulty");
		GUILayout.BeginHorizontal();		
		if(GUILayout.Button("Beginner"))
		{
			MainController.OnDifficultyModeChange(FDifficultyMode.Beginner, true);			
		}
		if(GUILayout.Button("Medium"))
		{
			MainController.OnDifficultyModeChange(FDifficultyMode.Medium, true);			
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Advanced"))
		{
			MainController.OnDifficultyModeChange(FDifficultyMode.Advanced, true);
		}
		if(GUILayout.Button("Pro"))
		{
			MainController.OnDifficultyModeChange(FDifficultyMode.Pro, true);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// Remote control
		if(GUILayout.Button("Mode 1"))
		{
			SetControlMode(FRCControlMode.Mode1);
		}
		if(GUILayout.Button("Mode 2"))
		{
			SetControlMode(FRCControlMode.Mode2);
		}
		if(GUILayout.Button("Mode 3"))
		{
			SetControlMode(FRCControlMode.Mode3);
		}
		if(GUILayout.Button("Mode 4"))
		{
			SetControlMode(FRCControlMode.Mode4);
		}
		GUILayout.EndHorizontal();

		if(GUILayout.Button("TestConsole Msg"))
		{
			console.Print("TEst Message " + msgCnt);
			msgCnt ++;
		}
		
	}


	#region MatchMaking
		
	public void InGameFindMatchButton()
	{
		FNetGUIController.MatchMakingEntryPoint();
	}
	
	#endregion


	/// <summary>
	/// Toggles the general loading screen.
	/// Used for external access
	/// </summary>
	/// <param name="st">St.</param>
	public virtual void ToggleGeneralLoadingScreen(bool st, string txt = "Loading...")
	{
		if(generalLoadingPanel != null)
		{
			
			// Logged only in debug builds; with no loading panel assigned the call does nothing.
			if(Debug.isDebugBuild)Debug.Log("ToggleGeneralLoadingScreen(" + st + ")");
			if(st)
			{
				generalLoadingPanel.ShowCustomPanel(txt);
			}else
			{
				generalLoadingPanel.HidePanel();
			}
		}
	}
}
