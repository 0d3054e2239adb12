/*
 * Sets up and runs a game scene: Awake applies an editor-only device override, pushes layer masks
 * and scale settings into the static controllers, and subscribes to arcade-mode and scene-reset
 * events. Start binds four input channels and then runs the start procedure. That procedure marks
 * the start status NotSetUp, unpauses, resets the scene, and after setupWaitTime picks the vehicle
 * and scenario, loads the camera and game mode, and marks the vehicle as spawned.
 * startProcedureLock keeps a second start from running until FinalSetups clears it. OnDestroy
 * clears the static references and removes the input delegates and event handlers.
 */
using UnityEngine;
using System.Collections;

public class SceneControllerGame : SceneController
{

    public FSceneDisplayInfo displayInfo;

    /// <summary>
    /// One camera holder entry per map mode; exposed for the scene setup and not read in this
    /// class.
    /// </summary>
    public FGameMapHolderInfo[] mapCameraHolderPositions;

    public FGameMapMode mapMode;


    public FLayerMask[] layerMasks;

    public LayerMask mainCameraLayerMask;

    public LayerMask playerRaycasts;

    /// <summary>
    /// World-to-unit scale written into FUnitConverter and GameController by GameControllerSetup.
    /// </summary>
    public float generalScaleFactor = 10.0f;

    /// <summary>
    /// Copied into GameController.dbDecayPerMeter for game scenes only.
    /// </summary>
    public float audioDBDecayPerMeter = 5.0f;

    public float visionDecayPerMeter = 5.0f;

    public InputId cameraChangeInputId ;

    public FInputChannel cameraChangeInput;
    /// <summary>
    /// Delegate instances are cached so OnDestroy can remove the same objects SetupInput
    /// registered.
    /// </summary>
    InputDelegate cameraIDg;

    public InputId pauseGameInputId ;

    public FInputChannel pauseGameInput;
    InputDelegate pauseIDg;

    public InputId lookBackInputId;

    public FInputChannel lookBackInput;
    InputDelegate lookBackIDg;

    public InputId vResetInputId = InputId.Reset;

    public FInputChannel vResetInput;
    InputDelegate vResetIDg;

    public GameObject dummyCamera;

    public FPlatformGOLoader cameraLoader;

    /// <summary>
    /// Applied to Physics.gravity by HandleArcadeModeSet; arcade gravity is a quarter of the
    /// realistic value (-24.5 vs -98.1).
    /// </summary>
    public Vector3 arcadeModeGravity = new Vector3(0f, -24.5f, 0f);
    public Vector3 realisticModeGravity = new Vector3(0f, -98.1f, 0f);


    /// <summary>
    /// When true and running in the editor, Awake pretends to be wPlatform and configures
    /// defaultDeviceInfo before base.Awake runs.
    /// </summary>
    public bool setDeviceInfo = false;
    public FDeviceInfo defaultDeviceInfo ;
    public RuntimePlatform wPlatform ;


    /// <summary>
    /// Guards RegisterEvents and DeRegisterEvents so handlers are added at most once and removed
    /// only if added.
    /// </summary>
    private bool eventsRegistered = false;

    /// <summary>
    /// Set when StartProcedure begins and cleared only in FinalSetups, so repeated start requests
    /// are ignored while a setup is in progress.
    /// </summary>
    private bool startProcedureLock = false;

    /// <summary>
    /// Game mode name, track and scene name are fallbacks used when the scene is opened directly
    /// without a game mode chosen in FGameData.
    /// </summary>
    public string gameModeName;

    public int gameModeTrack;

    public string startVehicle;

    public string sceneName;

    #region unity

    public override void OnDestroy()
    {
        base.OnDestroy();

        // The static references point at this scene's objects and would dangle once it is
        // destroyed.
        GameController.sceneController = null;
        GameController.actualTarget = null;
        GameController.actualPlayerHome = null;
        cameraChangeInput.RemoveDelegate(cameraIDg);
        pauseGameInput.RemoveDelegate(pauseIDg);
        lookBackInput.RemoveDelegate(lookBackIDg);
        vResetInput.RemoveDelegate(vResetIDg);

        DeRegisterEvents();
    }


	public override  void Awake()
    {

        // The override runs before base.Awake so the platform and touch flag are already set when
        // the base class initialises.
        if (setDeviceInfo && Application.isEditor)
        {
            MainController.actualPlatform = wPlatform;
            defaultDeviceInfo.ConfigureForDevice();
            //the remaining settings are set when the settings window is loaded
            MainController.hasTouchInput = defaultDeviceInfo.hasTouchInput;
        }

        base.Awake();


        MainControllerSetup();

        // Only game scenes register this controller with GameController and set the audio, vision
        // and scale values.
        switch (this.sceneType)
        {
            case FSceneType.GameScene:
                GameControllerSetup();
                break;
            default:
                break;
        }


        RegisterEvents();
	
	}


    void RegisterEvents()
    {
        if (eventsRegistered)
            return;

        MainController.onArcadeModeSet += HandleArcadeModeSet;
        GameController.onSceneReset += OnSceneReset;

        eventsRegistered = true;
    }
    void DeRegisterEvents()
    {
        if (!eventsRegistered)
            return;

        MainController.onArcadeModeSet -= HandleArcadeModeSet;
        GameController.onSceneReset -= OnSceneReset;
        eventsRegistered = false;
    }


    void OnSceneReset()
    {
    }


    /// <summary>
    /// True selects arcade gravity, false the realistic gravity; the change is global to the
    /// physics engine.
    /// </summary>
    void HandleArcadeModeSet(bool st)
    {
        if (st)
        {
            Physics.gravity = arcadeModeGravity;
        }
        else
        {
            Physics.gravity = realisticModeGravity;
        }
    }



    public override void Start()
    {
        base.Start();

        SetupInput();

        FirstStartProcedure();
    }

    public virtual void FirstStartProcedure()
    {
        StartProcedure();
    }


    /// <summary>
    /// Lock check comes first so a second call during setup only logs and returns.
    /// </summary>
    public virtual void StartProcedure()
    {
        if (startProcedureLock)
        {
            Debug.Log("SceneController Game StartProcedureLock = true");
            return;
        }

        GameController.SetStartStatus(FGameStartStatus.NotSetUp);
        GameController.UnPauseGame();

        startProcedureLock = true;
        GameController.OnSceneReset();

        // Both setup steps run after the same delay; SetStartStatus moves the status to
        // VehicleSpawned, which SetupGameMode and SimpleVehicleSwitcher.Start wait for.
        this.Invoke("GameSceneSetup", setupWaitTime);
        this.Invoke("SetStartStatus", setupWaitTime);
    }


    /// <summary>
    /// The pos argument is passed to the loader only when no camera controller exists yet; an
    /// existing camera is kept.
    /// </summary>
    public void LoadGameCamera( Vector3 pos)
    {
        if (FOculusHandler.OculusIsPresent())
        {
            // With an Oculus present the first device entry of the first platform is pointed at
            // the Oculus camera resource before loading.
            this.cameraLoader.platforms[0].devices[0].goResourceName = "CameraController_oculus";
        }
        

        if (GameController.cameraController == null )
            this.cameraLoader.LoadGo(pos);

        // The placeholder camera is switched off whether or not a new camera was loaded.
        if (dummyCamera != null)
        {
            dummyCamera.SetActive(false);
        }

    }

    #endregion


    /// <summary>
    /// Uses startVehicle only if no vehicle was chosen earlier; a missing vehicle is logged and
    /// actualVehicle stays null.
    /// </summary>
    void GameSceneSetup()
    {
        if (FGameData.actualVehicle == null)
        {
            if (MainController.gameData.GetVehicle(startVehicle) == null)
            {
                Debug.LogError("EditorSceneStarter Awake ERROR start vehicle could not be found");
            }

            FGameData.actualVehicle = MainController.gameData.GetVehicle(startVehicle);
        }

        // The scenario is set from sceneName only when none is set and a name is given.
        if (FGameData.actualScenario == null && !string.IsNullOrEmpty(sceneName))
        {
            FGameData.SetScenario(sceneName);
        }

        SpawnCamera();

        HandleGameMode();
    }

    void SetupGameModeStarter()
    {
        StartCoroutine(SetupGameMode());
    }

    /// <summary>
    /// Polls once per frame until the start status reaches VehicleSpawned, then starts the game
    /// mode's own setup coroutine and runs FinalSetups one second later, which releases the start
    /// lock.
    /// </summary>
    public IEnumerator SetupGameMode()
    {

        while (GameController.startStatus < FGameStartStatus.VehicleSpawned)
        {
            yield return null;
        }



        if (GameController.gameMode != null)
        {
            StartCoroutine(GameController.gameMode.MainSetup());
            Invoke("FinalSetups", 1.0f);
        }
        else
        {
            Debug.LogError("SetupGameMode , GameController.gameMode is nuLL !!!!");
        }
    }

    void SpawnCamera()
    {
        LoadGameCamera( Vector3.zero);
    }


    void HandleGameMode()
    {

        Debug.LogWarning("SceneCOntroller Handle Game Mode !");

        // With no game mode chosen, the serialized gameModeName and gameModeTrack are used;
        // sceneName is passed only when no scenario was set.
        if (FGameData.actualGameMode == null)
        {
            Debug.LogWarning("SceneCOntroller Handle Game Mode    FgameData.actualGameMode is NULL!!!!!");
            // scene could have been loaded directly as the editor scene
            if (!string.IsNullOrEmpty(sceneName) && FGameData.actualScenario == null)
            {
                MainController.gameModeHandler.LoadGameMode(sceneName, gameModeName, gameModeTrack);
            }
            else
            {
                MainController.gameModeHandler.LoadGameModeForActualScene(gameModeName, gameModeTrack);
            }
        }
        else
        {
            Debug.Log("Scenario "+(FGameData.actualScenario != null ? FGameData.actualScenario.name : "null"));
            Debug.Log(" game mode "+FGameData.actualGameMode.name);
            Debug.Log(" track "+FGameData.actualTrack.id);

            // With a chosen scenario its scenarioScene is loaded; without one the mode is loaded
            // for the current scene after an error is logged.
            if (FGameData.actualScenario != null)
            {
                MainController.gameModeHandler.LoadGameMode(FGameData.actualScenario.scenarioScene,
                                                        FGameData.actualGameMode.name, FGameData.actualTrack.id);
            }
            else
            {
                Debug.LogError("SceneController Scenario is null");
                MainController.gameModeHandler.LoadGameModeForActualScene(FGameData.actualGameMode.name, FGameData.actualTrack.id);
                
            }
        }

        // GameModeLoaded status is set one second later regardless of how loading went.
        Invoke("GameModeLoaded", 1f);

        // make sure game mode is set up properly
        HandleArcadeModeSet(MainController.arcadePhysics);
    }


    #region setups

    void MainControllerSetup()
    {
        // Layer masks are replaced only when the array has entries; an empty array keeps the
        // current masks.
        if (this.layerMasks != null && this.layerMasks.Length > 0)
        {
            FLayerMask.SetLayerMasks(this.layerMasks);
        }

        MainController.actualSceneType = this.sceneType;

        FDaytime.Reset();
    }

    void SetStartStatus()
    {
        GameController.SetStartStatus(FGameStartStatus.VehicleSpawned);
    }

    void GameControllerSetup()
    {
        GameController.sceneController = this;
        GameController.dbDecayPerMeter = this.audioDBDecayPerMeter;
        GameController.visionDecayPerMeter = this.visionDecayPerMeter;

        FUnitConverter.scale_factor = generalScaleFactor;
        // The multiplier is the reciprocal of the factor, so 10 gives 0.1; a factor of 0 makes it
        // infinite in float arithmetic.
        FUnitConverter.scale_multiplier = 1.0f / generalScaleFactor;

        GameController.generalScaleFactor = generalScaleFactor;

      
    }

    public virtual void SetupInput()
    {
        // Without an input controller no channel is fetched or bound.
        if (MainController.inputController != null)
        {
            cameraChangeInput = MainController.inputController.GetInput(cameraChangeInputId);
            pauseGameInput = MainController.inputController.GetInput(pauseGameInputId);
            lookBackInput = MainController.inputController.GetInput(lookBackInputId);
            vResetInput = MainController.inputController.GetInput(vResetInputId);

            // Delegates are created once and reused, so a repeated SetupInput registers the same
            // instances again.
            if (cameraIDg == null)
                cameraIDg = new InputDelegate(OnCameraInput);
            cameraChangeInput.RegisterDelegate(cameraIDg);

            if (pauseIDg == null)
            {
                pauseIDg = new InputDelegate(OnPauseInput);
                pauseIDg.name = "SceneControllerGame";
            }
            pauseGameInput.RegisterDelegate(pauseIDg);

            if (lookBackIDg == null)
                lookBackIDg = new InputDelegate(OnLookBackInput);
            lookBackInput.RegisterDelegate(lookBackIDg);

            if (vResetIDg == null)
                vResetIDg = new InputDelegate(OnVehicleResetInput);
            vResetInput.RegisterDelegate(vResetIDg);
        }
    }

    public void FinalSetups()
    {
        // Re-applies the current difficulty with the second argument true before the start lock is
        // released.
        MainController.OnDifficultyModeChange(MainController.actualDifficulty, true);

        startProcedureLock = false;
    }

    public void GameModeLoaded()
    {
        GameController.SetStartStatus(FGameStartStatus.GameModeLoaded);
    }

    public void GameModeReady()
    {
        GameController.SetStartStatus(FGameStartStatus.GameModeReady);
    }
    #endregion

    #region game inputs


    public void OnPauseInput(float vl)
    {
        // Values below 0.9 are treated as not pressed, so only near-full presses count.
        if (vl < 0.9f)
            return;

        // Debounced on real time, which keeps working while the game is paused; a press at 5.0 s
        // blocks further pauses until 5.3 s.
        if (pauseInputEndTime < Time.realtimeSinceStartup)
        {
            pauseInputEndTime = Time.realtimeSinceStartup + pauseInputRate;

            GameController.PauseTrigger();
        }
    }

    public void OnCameraInput(float vl)
    {
        if (vl < 0.9f)
            return;

        // Camera and look-back inputs also require a loaded camera controller; without one the
        // press is ignored and the timer is not advanced.
        if (cameraInputEndTime < Time.realtimeSinceStartup && GameController.cameraController != null)
        {
            cameraInputEndTime = Time.realtimeSinceStartup + cameraInputRate;
            GameController.cameraController.SwitchCamera();
        }
    }

    public void OnLookBackInput(float vl)
    {
        if (vl < 0.9f)
            return;

        if (lookBackEndTime < Time.realtimeSinceStartup && GameController.cameraController != null)
        {
            lookBackEndTime = Time.realtimeSinceStartup + lookBackInputRate;
            GameController.cameraController.LookBack();
        }
    }

    public void OnVehicleResetInput(float vl)
    {
        if (vl < 0.9f)
            return;

        // Reset is limited to once per second.
        if (resetEndTime < Time.realtimeSinceStartup)
        {
            resetEndTime = Time.realtimeSinceStartup + resetInputRate;
            PlayerReset();
        }
    }


    public void PlayerReset()
    {
        // The game mode handles the reset when one exists; otherwise the vehicle resets itself.
        if (GameController.localPlayer != null && GameController.localPlayer.actualVehicle != null)
        {
            if (GameController.gameMode != null)
                GameController.gameMode.PlayerReset(GameController.localPlayer);
            else
                GameController.localPlayer.actualVehicle.CReset();

            // The V_res counter is incremented on the current account, merged with IfBigger.
            if (FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null)
                FAccountsManager.sharedManager.CurrentAccount.SetStat("V_res",
                    FAccountsManager.sharedManager.CurrentAccount.GetStat("V_res", 0L) + 1,
                    LorsaVex.GameDatumMergeCondition.IfBigger);
        }
    }

    float pauseInputEndTime = 0;
    float pauseInputRate = 0.3f;

    float cameraInputEndTime = 0;
    float cameraInputRate = 0.3f;

    float lookBackEndTime = 0;
    float lookBackInputRate = 0.3f;

    float resetEndTime = 0;
    float resetInputRate = 1f;
    #endregion

    #region getters





    #endregion
}
