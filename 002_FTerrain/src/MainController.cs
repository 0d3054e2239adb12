/*
 * Holds the game's global state as static fields and methods: difficulty and arcade physics, unit
 * systems, camera and quality settings, and scene loading. RegisterEvents subscribes
 * PlayerDataLoaded to FAccountsManager.onAccountDataLoaded. When account data loads,
 * PlayerDataLoaded reads the saved values from FPlayerPrefs and pushes them through the same
 * setters the settings use, so listeners hear the restored values. Most setters store the value,
 * persist it under a short key and raise a matching event or action. Scene changes go through
 * GoToScene, often by way of NeutralScene, with the final target left in SceneToLoadAfterNeutral.
 * A running network session prompts before it is dropped.
 */
using UnityEngine;

using LorsaVex;

public static class MainController {

    /// <summary>
    /// Parallel arrays: each name labels the mode at the same index, so both arrays of a pair must
    /// keep the same length.
    /// </summary>
    public static int[] planeDifficultyModes = new int[] {1,2,3};
    public static string[] planeDifficultyModeNames = new string[] {"Beginner", "Normal", "Pro"};
    public static int[] heliDifficultyModes = new int[] {0,1,2,3};
    public static string[] heliDifficultyModeNames = new string[] {"Beginner", "Medium", "Advanced", "Pro"};

    public static Material shadowDummyMaterial = null;

    public static FInputController inputController = null;
	public static FPlayer localPlayer = null;
	/// <summary>
	/// Target for after NeutralScene; set right before each load of NeutralScene here.
	/// </summary>
	public static string SceneToLoadAfterNeutral = null;

    /// <summary>
    /// Decides where OnDifficultyModeChange saves and whether loadMainMenu passes through
    /// NeutralScene.
    /// </summary>
    public static FSceneType actualSceneType;

    public static SceneController sceneController = null;
    public static string mainMenuSceneName = "MainMenu";


    public static RuntimePlatform actualPlatform = Application.platform;
	public static FDeviceInfo actualDeviceInfo = null;

    public static FDifficultyMode[] allowedDifficulties;
    public static FScenarioSettings scenarioSettings;

    public static bool alwaysSunnyMode = false;
    public static bool coldFusionMode = false;
   


    public static FGameData gameData = null;
    public static bool multiplayerMode = false;
    public static FMenuCamera mainMenuCamera = null;
    public static FGUIPersistantController persistantGUI;

    public static GeneralUnitSystem wantedGeneralUnitSystem;
    public static SpeedUnits wantedSpeedUnit = SpeedUnits.kph;
    public static MeasureUnits wantedMeasureUnit = MeasureUnits.Meter;

    public static System.Action<GeneralUnitSystem> onUserGeneralUnitSystemChanged;

    public static bool canWarmupShaders;

    public static int actualDeviceId = 0;

    public static int deviceAspectRatioId;
    public static int qualitySettingId;
    public static int unityQualityId;

    public static int reflectionRendererMaxImportance = 0;
    public static float guiScale = 1;

    public static int wantedFPS = 30;
    public static bool useFog;
    public static bool disableAudioFilters = false;

    public static float mainCameraViewDistance = 3000;
    public static bool handleBackgroundCameraViewDistance = false;
    public static float backgroundCameraViewDistance = 15000;

    public static FLayerCullingInfo[] layerCullInfos;

    public static float maxShadowDistance = 500;
	public static float mainCubemapUpdateRate = 10f; // reflection cam takes X seconds to update
	public static int mainCubemapResolution;

	public static string sceneSaveSuffix;

    public static float fpvCameraFov = 110;
    public static bool followCameraBankMode = false;


    public static float groundCameraMinFov = 20;
    public static float groundCameraFovZoomStartDistance = 150;

    public static bool socialInviteActive = false;
    public static bool hasAccellerometer = false;
    public static bool hasQualitySettingsPanelEnable = false;
    public static bool hasInAppPurchases = false;

    public static bool canMapInput = true;
    public static bool hasTouchInput = false;

    public static int actualRandomSeed;

    public static FVehicleHandler vehicleHandler;
    public static FGameModeHandler gameModeHandler;
    public static FAddonResourceHandler addonLoader;

	public static string vehicleToLoad;
	public static int[] vehicleAddonsToLoad;
	public static string[] vehicleAddonsNameToLoad;

    public static string[] postEffects;


    public static KeyCode joystickClickButton;

    public static event System.Action<KeyCode> onJoystickClickButtonChanged;

    public static System.Action onWillLoadScene;

    public static FGameTips tips;

    public static FGUIMenuPerspectiveGUIController menuBlueprintGUI;

    public static event System.Action<SpeedUnits> onUserSpeedUnitChanged;
    public static event System.Action<MeasureUnits> onUserMeasureUnitChanged;

    /// <summary>
    /// Default until PlayerDataLoaded restores the saved value.
    /// </summary>
    public static FDifficultyMode actualDifficulty = FDifficultyMode.Advanced;

    public static event System.Action<FDifficultyMode> onDifficultyModeChange;

    public static System.Action onQualityUpdate;
    public static System.Action onQualitySet;

    /// <summary>
    /// Keeps RegisterEvents from subscribing PlayerDataLoaded twice.
    /// </summary>
    public static bool eventsRegistered = false;


    public static bool arcadePhysics = false;
    public static System.Action<bool> onArcadeModeSet;
    public static string arcadeModeSuffix = "_Arcd";


    /// <summary>
    /// Sets arcade physics, persists it under "AcMd" and then notifies listeners; with arcade on,
    /// listeners see the difficulty already forced to Advanced.
    /// </summary>
    public static void SetArcadePhysics(bool st){
        // Set before the calls below, so OnDifficultyModeChange never saves from here: arcade on
        // forces save off, and both calls pass false.
        arcadePhysics = st;

        if(st) {
            OnDifficultyModeChange(FDifficultyMode.Advanced, false);
        } else {
            // Re-announces whatever actualDifficulty holds; after an earlier arcade-on call, that
            // is Advanced.
            OnDifficultyModeChange(actualDifficulty, false);
        }
        FPlayerPrefs.SetBool("AcMd", st, true, GameDatumMergeCondition.Always);
        if(onArcadeModeSet != null){
            onArcadeModeSet(arcadePhysics);
        }
    }

    public static void RegisterEvents() {
        if(eventsRegistered == false) {
            eventsRegistered = true;
            FAccountsManager.onAccountDataLoaded += PlayerDataLoaded;
        }
    }

    public static void DeRegisterEvents() {
        FAccountsManager.onAccountDataLoaded -= PlayerDataLoaded;
    }

    /// <summary>
    /// Restores in order: unit system first (raising unit events), then the sunny and cold fusion
    /// flags, difficulty, arcade physics and camera settings.
    /// </summary>
    public static void PlayerDataLoaded() {

        wantedGeneralUnitSystem = (GeneralUnitSystem) FPlayerPrefs.GetInt("GUS_");
        
        SetGeneralUnitSystem(wantedGeneralUnitSystem);

        alwaysSunnyMode = FPlayerPrefs.GetBool("ASnnM_");
        coldFusionMode = FPlayerPrefs.GetBool("CldFsM_");


        // Fallback for scene types other than MainMenu and LoaderScene, where df_def is not read.
        int savedDifficulty = 1;
        FDifficultyMode def = FDifficultyMode.Advanced;

       
        // Seeds df_def with Advanced on first load so later reads find a key.
        if(!FPlayerPrefs.HasKey("df_def")) {
            FPlayerPrefs.SetInt("df_def", (int) def, true, GameDatumMergeCondition.Always);
        }


        switch(actualSceneType) {
            case FSceneType.MainMenu:
                if(FPlayerPrefs.HasKey("df_def")) {
                    savedDifficulty = FPlayerPrefs.GetInt("df_def");
                }
                
                break;
            case FSceneType.LoaderScene:
                if(FPlayerPrefs.HasKey("df_def")) {
                    savedDifficulty = FPlayerPrefs.GetInt("df_def");
                }

            break;
        }

        // Assigned directly, so no difficulty event fires here; SetArcadePhysics below raises one.
        actualDifficulty = (FDifficultyMode) savedDifficulty;




        // With no AcMd key, arcade physics defaults to on unless the difficulty is Pro. Because
        // arcade on forces Advanced, a fresh account with df_def just seeded ends with arcade on
        // at Advanced.
        if(!FPlayerPrefs.HasKey("AcMd")) {
            if(actualDifficulty == FDifficultyMode.Pro) {
                SetArcadePhysics(false);
            } else {
                SetArcadePhysics(true);
            } 

        } else {
            SetArcadePhysics(FPlayerPrefs.GetBool("AcMd"));
        }



        LoadCameraSettings();


    }


    public static void SetAlwaysSunnyMode(bool st){
        alwaysSunnyMode = st;

        FPlayerPrefs.SetBool("ASnnM_", st, true,  GameDatumMergeCondition.Always);
    }

    public static void SetColdFusionMode(bool st) {
        coldFusionMode = st;

        FPlayerPrefs.SetBool("CldFsM_", st,true,  GameDatumMergeCondition.Always);
    }

    /// <summary>
    /// Seeds UnityEngine.Random for the whole game and keeps the value in actualRandomSeed.
    /// </summary>
    public static void SetRandomSeed(int sd) {
        actualRandomSeed = sd;
        Random.seed = sd;
        Debug.Log("MainController SetRandomSeed "+ actualRandomSeed);
    }

	/// <summary>
	/// General listeners hear the change before the speed and measure events fire; a value other
	/// than Metric or Imperial is saved but leaves both units unchanged.
	/// </summary>
	public static void SetGeneralUnitSystem(GeneralUnitSystem w) {

        wantedGeneralUnitSystem = w;
        FPlayerPrefs.SetInt("GUS_", (int) w, true,  GameDatumMergeCondition.Always);

        if(onUserGeneralUnitSystemChanged != null) {
            onUserGeneralUnitSystemChanged(w);
        }

        switch(wantedGeneralUnitSystem) {
            case GeneralUnitSystem.Metric:
                SetSpeedUnit(SpeedUnits.kph);
                SetMeasureUnit(MeasureUnits.Meter);
                break;

            case GeneralUnitSystem.Imperial:
                SetSpeedUnit(SpeedUnits.mph);
                SetMeasureUnit(MeasureUnits.Feet);
                break;
        }

    }

    public static void SetSpeedUnit(SpeedUnits wsp) {
        
        wantedSpeedUnit = wsp;

        if(onUserSpeedUnitChanged != null) {
            onUserSpeedUnitChanged(wantedSpeedUnit);
        }
    }

    public static void SetMeasureUnit(MeasureUnits wsp) {
        wantedMeasureUnit = wsp;

        if(onUserMeasureUnitChanged != null) {
            onUserMeasureUnitChanged(wantedMeasureUnit);
        }

    }

    public static void SetJoyClicButton(KeyCode key) {
        joystickClickButton = key;

        if(onJoystickClickButtonChanged != null) {
            onJoystickClickButtonChanged(joystickClickButton);
        }
    }


    /// <summary>
    /// None is never allowed, and a null allowedDifficulties allows nothing, so ProcessDifficulty
    /// then ends in its failure log.
    /// </summary>
    public static bool IsDifficultyAllowed(FDifficultyMode md){
		
		if(md == FDifficultyMode.None){
			return false;
		}


        Debug.Log("IsDifficultyAllowed");



        if(allowedDifficulties != null){
            for(int i=0; i < allowedDifficulties.Length; i++){
				if(md == allowedDifficulties[i]){
					return true;
				}
			}
		}


		return false;

	}

	/// <summary>
	/// Keeps an allowed difficulty. Otherwise it steps from the current value down to 0, then from
	/// the current value up to Pro, and switches to the first allowed one through
	/// OnDifficultyModeChange, which saves it. Example: the current value is below Pro and only Pro
	/// is allowed; the downward pass finds nothing, and the upward pass stops at Pro.
	/// </summary>
	public static void ProcessDifficulty(){
		if(IsDifficultyAllowed(MainController.actualDifficulty)) {
		
		}
		else {
			
			if(actualDifficulty < FDifficultyMode.None) {
                for(int i=(int) actualDifficulty; i >= 0; i--) {

                    FDifficultyMode d = (FDifficultyMode) i;
                    
                    if(IsDifficultyAllowed(d)) {
                        OnDifficultyModeChange(d);
                        return;
                    }

                }
            }

            if(actualDifficulty < FDifficultyMode.Pro) {
                for(int i=(int) actualDifficulty; i < (int)FDifficultyMode.Pro +1; i++) {

                    FDifficultyMode d = (FDifficultyMode) i;
                    
                    if(IsDifficultyAllowed(d)) {
                        OnDifficultyModeChange(d);
                        return;
                    }

                }
            }


            Debug.LogError("MainController ProcessDifficulty  FAIL , couldnt find a correct difficulty mode");
		}
	}


    /// <summary>
    /// Arcade mode turns saving off, and None becomes Medium. A key is written only when the value
    /// changes, a local player exists and save holds.
    /// </summary>
    public static void OnDifficultyModeChange(FDifficultyMode id, bool save = true){
        

        if(arcadePhysics){
            save = false;
        }

        if(id == FDifficultyMode.None) {
            id = FDifficultyMode.Medium;
        }

        if(actualDifficulty != id && localPlayer != null && save) {
            // The main menu saves df_def; elsewhere the value is saved per vehicle under df_ plus
            // its name, or not at all when no vehicle is set.
            if(actualSceneType == FSceneType.MainMenu) {
                Debug.Log(" MainController OnDifficultyModeChange stored "+ (int) id +" as df_def");
                FPlayerPrefs.SetInt("df_def", (int) id, true, GameDatumMergeCondition.Always);
            }
            else {
                if(FGameData.actualVehicle != null) {
                    Debug.Log(" MainController OnDifficultyModeChange stored "+ (int) id +" as df_"+ FGameData.actualVehicle.name);
                    FPlayerPrefs.SetInt("df_"+FGameData.actualVehicle.name, (int) id, true, GameDatumMergeCondition.Always);
                }
            }
        }

        

        // The value and event are applied even when nothing was saved.
        actualDifficulty =id;

        if(onDifficultyModeChange != null){
            onDifficultyModeChange(id);
        }
    }

    /// <summary>
    /// While a network session runs and the GUI exists, asks first; disconnectDelegate receives the
    /// answer.
    /// </summary>
    public static void LoadMainMenu() {

        if(FNetwork.Running && persistantGUI != null) {
            persistantGUI.ShowAcceptWindow(disconnectDelegate, "Warning", "You will loose network connection and drop the current session.");
        }
        else {
            loadMainMenu();
        }

    }

    /// <summary>
    /// 1 accepts: disconnect, then load; 0 cancels and leaves the session running.
    /// </summary>
    static void disconnectDelegate(int id) {
		switch(id) {
		case 0:
			break;
			
		case 1:
			FNetwork.Disconnect();
			loadMainMenu();
			break;
		}
	}

    static void disconnectDelegateReload(int id) {
		switch(id) {
		case 0:
			break;
			
		case 1:
			FNetwork.Disconnect();
			reloadScene();
			break;
		}
	}

    public static void ReloadScene() {
        
        if(FNetwork.Running && persistantGUI != null) {
            persistantGUI.ShowAcceptWindow(disconnectDelegateReload, "Warning", "You will loose network connection.");
        }
        else {
            reloadScene();
        }
    }

    /// <summary>
    /// Reloads by loading NeutralScene with the current scene queued after it, not by loading the
    /// current scene directly.
    /// </summary>
    static void reloadScene() {

		if(persistantGUI != null) {
			persistantGUI.ShowLoadingScreen();
		}

		GameController.UnPauseGame();
		
		SceneToLoadAfterNeutral = Application.loadedLevelName;

        GoToScene("NeutralScene");
    }

    /// <summary>
    /// A game scene reaches the menu through NeutralScene; other scene types load it directly.
    /// </summary>
    static void loadMainMenu() {

		if(persistantGUI != null) {
			persistantGUI.ShowLoadingScreen();
		}

		GameController.UnPauseGame();

		if(actualSceneType == FSceneType.GameScene) {
			SceneToLoadAfterNeutral = mainMenuSceneName;
			GoToScene("NeutralScene");
		}
		else {	
			GoToScene(mainMenuSceneName);
		}
    }

    /// <summary>
    /// onWillLoadScene fires before every load; NeutralScene loads synchronously, every other scene
    /// asynchronously.
    /// </summary>
    public static void GoToScene(string tgtName) {
        Debug.Log("GoToScene  tgtName " + tgtName);

        if(onWillLoadScene != null) {
            onWillLoadScene();
        }

        if(tgtName == "NeutralScene") {
            Application.LoadLevel(tgtName);
        }
		else {
		    Application.LoadLevelAsync(tgtName);
		}
	}


    /// <summary>
    /// Fills FGameData first, because LoadGame reads the track and scenario from there.
    /// </summary>
    public static void LoadGame(string scenario, string gameMode, string level, string vehicle) {

        FGameData.SetScenario(scenario);
        FGameData.SetGameMode(gameMode);
        FGameData.SetTrack(level);
        FGameData.SetVehicle(vehicle);

        LoadGame();

    }

    /// <summary>
    /// Drops any client-or-higher network session without asking. A track's overrideScene wins over
    /// the scenario scene.
    /// </summary>
    public static void LoadGame() {

        Debug.Log("<b>LOAD GAME CALLED</b>");

        if(FNetwork.Status >= NetworkStatus.Client) {
            FNetwork.Disconnect();
        }

        if(persistantGUI != null) {
			persistantGUI.ShowLoadingScreen();		
		}

        GameController.UnPauseGame();

		string tgtLevel;

        if(FGameData.actualTrack != null && !string.IsNullOrEmpty(FGameData.actualTrack.overrideScene)) {
			tgtLevel = FGameData.actualTrack.overrideScene;
			SceneToLoadAfterNeutral = FGameData.actualTrack.overrideScene;
		}
        else {
			SceneToLoadAfterNeutral = FGameData.actualScenario.scenarioScene;
			tgtLevel = FGameData.actualScenario.scenarioScene;
		}


		// If the target is already loaded, the scene is restarted in place through StartProcedure
		// instead of reloading.
		if(tgtLevel != Application.loadedLevelName) {
			GoToScene("NeutralScene");
		}
		else {
			persistantGUI.ShowLoadingScreen();
            Resources.UnloadUnusedAssets();
            persistantGUI.HideGeneralSettingsPanel();
            
			GameController.sceneController.StartProcedure();
		}
    }

    public static void OnQualityUpdate() {
        if(onQualityUpdate != null) {
            onQualityUpdate();
        }
    }

    public static void OnQualitySet() {
        if(onQualitySet != null) {
            onQualitySet();
        }
    } 

    /// <summary>
    /// Resets view distances and layer culling to the device profile and raises onQualityUpdate;
    /// without a profile nothing changes.
    /// </summary>
    public static void RestoreQualitySettings() {
        if (actualDeviceInfo != null) {
            mainCameraViewDistance = actualDeviceInfo.mainCameraViewDistance;
            handleBackgroundCameraViewDistance = actualDeviceInfo.handleBackgroundCamera;
            backgroundCameraViewDistance = actualDeviceInfo.backgroundCameraViewDistance;
            
            layerCullInfos = actualDeviceInfo.layerViewDistances;
            OnQualityUpdate();

            Debug.LogWarning("MainController RestoreQualitySettings  mainCameraViewDistance " + mainCameraViewDistance + " layerCullInfos.Length "+ layerCullInfos.Length);
        }
    }



    public static System.Action onCameraSettingsUpdate;

    public static void CameraSettingsUpdate(){
         if(onCameraSettingsUpdate != null) {
            onCameraSettingsUpdate.Invoke();
        }
    }

    /// <summary>
    /// Each setting keeps its current value when its key is absent; the ground camera keys use the
    /// same extra false argument as when they are written. Listeners are notified once at the end.
    /// </summary>
    public static void LoadCameraSettings() {
        
        if(FPlayerPrefs.HasKey("FCamBank")) {
            followCameraBankMode = FPlayerPrefs.GetBool("FCamBank");
        }
        
        if(FPlayerPrefs.HasKey("FCamFpvFov")) {
            fpvCameraFov = FPlayerPrefs.GetFloat("FCamFpvFov");
        }

        if(FPlayerPrefs.HasKey("FCamGroundMinFov", false)) {
            groundCameraMinFov = FPlayerPrefs.GetFloat("FCamGroundMinFov", false);
        }

        if(FPlayerPrefs.HasKey("FCamGroundMinFovDist", false)) {
            groundCameraFovZoomStartDistance = FPlayerPrefs.GetFloat("FCamGroundMinFovDist", false);
        }

        CameraSettingsUpdate();

    }

    #region Settings

    /// <summary>
    /// Each camera setter stores the value, persists it under the key LoadCameraSettings reads,
    /// then raises onCameraSettingsUpdate.
    /// </summary>
    public static void SetFollowCameraBankMode(bool st){
        followCameraBankMode = st;

        FPlayerPrefs.SetBool("FCamBank", followCameraBankMode);

        CameraSettingsUpdate();
    }

    public static void SetWantedCameraFOV(float vl) {
        fpvCameraFov = vl;

        FPlayerPrefs.SetFloat("FCamFpvFov", fpvCameraFov);

        CameraSettingsUpdate();
    }

    public static void SetWantedGroundCameraMinFov(float vl) {
        groundCameraMinFov = vl;

        FPlayerPrefs.SetFloat("FCamGroundMinFov", groundCameraMinFov, false);

        CameraSettingsUpdate();
    }

    public static void SetWantedGroundCameraMinFovDistance(float vl) {
        groundCameraFovZoomStartDistance = vl;

        FPlayerPrefs.SetFloat("FCamGroundMinFovDist", groundCameraFovZoomStartDistance, false);

        CameraSettingsUpdate();
    }
    #endregion

	/// <summary>
	/// Only logs an error; the application keeps running.
	/// </summary>
	public static void QuitApplication() {
		
		Debug.LogError("QuitApplication() - Current Platform is not supported");
	}

}
