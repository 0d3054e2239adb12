/*
 * A static hub of shared game state and event relays. It holds references to the scene's
 * controllers, the player list, and the aim, throttle, control-mode and pause state, and passes
 * each change on to subscribers through delegates that are checked for null first. RegisterEvents
 * hooks it to MainController's scene-load event and to account data loads. Before each scene load,
 * OnWillLoadLevel clears per-scene references, drops the emitter lists and removes their
 * subscribers. Players are kept in a list sorted by id, and each vehicle's control mode is saved
 * under its name and restored by HandleControlMode.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public static class GameController
{
    public static FGameGUIControllerRC sceneGUIController;
    public static FGameGUIControllerMenu menuGUIController;
    public static FGameGUIType actualGUIType;
    public static FDebugGUIController debugGUIController;
    public static FCameraController cameraController;
    public static SceneControllerGame sceneController;
    public static VehicleHomesController vehicleHomesController;
    public static string gameModeResource;
    public static FGameMode gameMode;
    public static FStartLightsController startLightsController;
    public static int startStatus;
    public static System.Action<int> onGameStartStatusChange;
    public static float generalScaleFactor = 10.0f;
    public static FVehicleHome actualPlayerHome;
    public static Transform lastSpawnPosition;
    public static int lastLandingBaseId;
    public static FScenarioDoorController doorController;
    public static bool playerVehicleLock;
    public static FTimer timer;
    public static LayerMask mainCameraLayerMask;
    public static LayerMask playerRaycasts;
    public static FCameraTarget aimModeCameraInfos;
    public static System.Action<FCameraTarget> onAimModeInfoChange;
    public static System.Action<bool> onAimModeStatusChange;
    public static bool aimModeStatus;
    public static System.Action<FGameMode> onGameModeLoaded;
    public static System.Action onDataRefresh;
    public static WeatherController weatherController;
    public static float purchasePopUpTimer_1;
    public static System.Action<Vector3> onGeneralPositionOffsetUpdate;
    public static void OnGeneralPositionOffsetUpdate(Vector3 offset)
    {
        if(onGeneralPositionOffsetUpdate != null){
            onGeneralPositionOffsetUpdate(offset);
        }
    }
    public static void OnAimModeStatusChange(bool st)
    {
        aimModeStatus = st;
        if(onAimModeStatusChange != null){
            onAimModeStatusChange(aimModeStatus);
        }
    }
    public static void SetAimModeCameraTarget(FCameraTarget tgt)
    {
        aimModeCameraInfos = tgt;
        if(onAimModeInfoChange != null){
            onAimModeInfoChange(aimModeCameraInfos);
        }
    }
    public static void ResetAimModeInput()
    {
        MainController.inputController.SetInput(InputId.AimMode, false);
    }
    public static void OnGameModeLoaded(FGameMode gm)
    {
        if(onGameModeLoaded != null){
            onGameModeLoaded(gm);
        }
    }
    /// <summary>
    /// Guards RegisterEvents and DeRegisterEvents so repeated calls neither add the same handlers
    /// twice nor remove ones that were never added. Each SceneController.Awake calls
    /// RegisterEvents, so without the flag every new scene would stack another subscription.
    /// </summary>
    static bool eventsRegistered;
    public static void RegisterEvents()
    {
        if(eventsRegistered){
            return;
        }
        MainController.onWillLoadScene += OnWillLoadLevel;
        FAccountsManager.onAccountDataLoaded += OnDataRefresh;
        eventsRegistered = true;
    }

    public static void DeRegisterEvents()
    {
        if(!eventsRegistered){
            return;
        }
        MainController.onWillLoadScene -= OnWillLoadLevel;
        FAccountsManager.onAccountDataLoaded -= OnDataRefresh;
        eventsRegistered = false;
    }

    public static void OnDataRefresh()
    {
        if(onDataRefresh != null){
            onDataRefresh();
        }
    }

    /// <summary>
    /// Runs before a new scene loads. It forgets the previous scene's home, spawn point and homes
    /// controller, and nulls the emitter lists and their add events, so objects and listeners from
    /// the old scene are neither kept nor notified. The Add methods recreate the lists on demand.
    /// </summary>
    public static void OnWillLoadLevel()
    {
        if(actualPlayerHome != null){
            actualPlayerHome = null;
        }
        if(lastSpawnPosition != null){
            lastSpawnPosition = null;
        }
        if(vehicleHomesController != null){
            vehicleHomesController = null;
        }
        soundEmitters = null;
        visionEmitters = null;
        onSoundEmitterAdd = null;
        onVisionEmitterAdd = null;
        aimModeCameraInfos = null;
    }


	public static FRCControlMode  actualControlMode;
	public static System.Action<FRCControlMode > onControlModeChange;
	/// <summary>
	/// Stores the mode, saves it for the current vehicle if there is one, then updates the scene
	/// GUI and notifies listeners. HandleControlMode calls this too, so a restored value is written
	/// back unchanged.
	/// </summary>
	public static void SetControlMode(FRCControlMode cm)
	{
		actualControlMode = cm;
		if(FGameData.actualVehicle != null){
			// HandleControlMode subtracts 1 and treats a negative result as "nothing saved". For
			// example, mode 0 is stored as 1 and read back as 0, while a stored 0 reads as -1 and
			// falls back to the vehicle default.
			int val_0 = (int)actualControlMode+1;//avoid to be zero
			FPlayerPrefs.SetInt("CM_V_"+FGameData.actualVehicle.name, val_0, true, LorsaVex.GameDatumMergeCondition.Always);
		}
		if(sceneGUIController != null){
			sceneGUIController.SetControlMode(actualControlMode);
		}
		if(onControlModeChange != null){
			onControlModeChange(actualControlMode);
		}
	}

	public static void SaveControlMode()
	{

	}
	
	/// <summary>
	/// Restores the control mode for FGameData.actualVehicle. It uses the saved per-vehicle value
	/// first, then the local player's RCVehicleController default. Any other case only logs an
	/// error and leaves the mode unchanged.
	/// </summary>
	public static void HandleControlMode()
	{
        if(FGameData.actualVehicle != null){
		    int val_0		= FPlayerPrefs.GetInt("CM_V_"+FGameData.actualVehicle.name, true)-1;
		    if(val_0 >= 0) {
			    FRCControlMode control_mode = (FRCControlMode)val_0;
			    SetControlMode(control_mode);
            }else if(localPlayer != null && localPlayer.actualVehicle != null){
			    RCVehicleController rcVehicleController = localPlayer.actualVehicle as RCVehicleController;
			    if(rcVehicleController) {
				    SetControlMode(rcVehicleController.defaultControlMode);
			    } else {
				    Debug.LogError("GameController: cannot SetControlMode() on a vehicle that is not an RCVehicleController");
			    }
            }else{
                Debug.LogError("HandleControlMode Mega error no vehicle to set control mode to");
            }
        }else{
            Debug.LogError("GameController HandleControlMode   FGameData.actualVehicle is null");
        }
    }

    public static System.Action onSceneReset;
    public static void OnSceneReset()
    {
        if(onSceneReset != null)
        {
            onSceneReset();
        }
    }

    /// <summary>
    /// Stores the status first, so listeners reading startStatus during the callback see the new
    /// value.
    /// </summary>
    public static void SetStartStatus(int id)
    {
        startStatus = id;
        OnGameStartStatusChange(id);
    }

    public static System.Action onGameModeMainSetup;
    public static System.Action onPreGameModeStart;
    public static System.Action onGameModeDestroy;

    public static void PreGameModeStart()
    {
        if(onPreGameModeStart != null){
            onPreGameModeStart();
        }
    }

    public static void GameModeDestroy()
    {
        if(onGameModeDestroy != null){
            onGameModeDestroy();
        }
    }
    
    public static void GameModeMainSetup()
    {
        if(onGameModeMainSetup != null){
            onGameModeMainSetup();
        }
    }

    public static void GameModeStart()
    {
        Debug.LogWarning("GameController GameModeStart");
        if(onGameModeStart != null){
            onGameModeStart();
        }
    }

    public static void GameModeEnded()
    {
        Debug.LogWarning("GameController GameModeEnded");
        if(onGameModeEnd != null){
            onGameModeEnd();
        }
    }

    public static void OnGameStartStatusChange(int st)
    {
        if(onGameStartStatusChange != null){
            onGameStartStatusChange(st);
        }
    }

    /// <summary>
    /// Returns null when there is no main streaming area, or when that object has no FAreaInfo
    /// component, so callers must check the result.
    /// </summary>
    public static FAreaInfo GetAreaInfo()
    {
        FAreaInfo areaInfo = null;
        if(StreamingArea.mainArea != null){
            areaInfo = StreamingArea.mainArea.GetComponent<FAreaInfo>();
        }else{
            Debug.LogError("StreamingArea == NULL");
        }
        return areaInfo;
    }

    public static event System.Action<int> onGamePause;
    public static event System.Action<FThrottleMode> onThrottleModeChange;
    public static FPlayer scenarioPlayer;
    /// <summary>
    /// The capacity of 64 only preallocates space; it is not a limit. AddPlayer, RemovePlayer and
    /// SortPlayers keep the list ordered by ascending id.
    /// </summary>
    public static List<FPlayer> players = new List<FPlayer>(64);
    public static System.Action onGameModeStart;
    public static System.Action onGameModeEnd;
    public static event System.Action<GameObject> onSetTarget;
    public static event System.Action<int> onCameraChange;
    public static event System.Action<FSoundEmitter> onSoundEmitterAdd;
    public static event System.Action<FVisionEmitter> onVisionEmitterAdd;
    public static event System.Action<FVehicleHome, VehicleController> onVehicleAtBase;
    public static event System.Action<FVehicleHome, VehicleController> onVehicleLeftBase;
    public static event System.Action onLocalPlayerSpawned;
    public static event System.Action<FPlayer> onPlayerDead;
    /// <summary>
    /// Forwards to MainController, so both classes always share one local player value.
    /// </summary>
    public static FPlayer localPlayer
    {
        get { return MainController.localPlayer; }
        set { MainController.localPlayer = value; }
    }

    /// <summary>
    /// Recounted on each access by scanning the whole list, so it reflects the list's current
    /// contents.
    /// </summary>
    public static int HumanPlayerCount
    {
        get {
            int cnt = 0;
            for(int i = 0, iMax = players.Count; i < iMax; i++){
                FPlayer pl			= players[i];
                if(pl.IsHumanPlayer){
                    cnt++;
                }
            }
            return cnt;
        }
    }
    public static Transform playerTransform;
    public static Transform actualCameraTransform;
    
    /// <summary>
    /// True unless some non-null, non-excluded player has no vehicle; an empty list gives true. For
    /// example, with one excluded player without a vehicle and two others with vehicles, the result
    /// is true.
    /// </summary>
    public static bool AllPlayersNotExcludedHaveVehicle
    {
        get {
            bool res			= true;
            int pCnt			= players.Count;
            FPlayer pl;
            for(int i = 0; i < pCnt; i++){
                 pl				= players[i];
                if(pl != null && !pl.excludeFromGMPlayers && pl.actualVehicle == null){
                    res			= false;
                    break;
                }
            }
            return res;
        }
    }
    /// <summary>
    /// Same scan as the vehicle check, but on isReady; an empty list or a list of only excluded
    /// players gives true.
    /// </summary>
    public static bool AllPlayersNotExcludedAreReady
    {
        get {
            bool res			= true;
            int pCnt			= players.Count;
            FPlayer pl;
            for(int i = 0; i < pCnt; i++){
                pl				= players[i];
                if(pl != null && !pl.excludeFromGMPlayers && pl.isReady == false){
                    res			= false;
                    break;
                }
            }
            return res;
        }
    }
    /// <summary>
    /// Linear search by id. When nothing matches it returns scenarioPlayer, which may itself be
    /// null, rather than null.
    /// </summary>
    public static FPlayer PlayerById(int id)
    {
        FPlayer res			= players.Find(delegate(FPlayer x) {
            return (id == x.id);
        });

        if(res == null){
            res					= scenarioPlayer;
        }
        return res;
    }

    /// <summary>
    /// Service bots are refused with an error. At network status Client or below, a player whose id
    /// is already taken gets players.Count as its new id. For example, with ids 0, 1 and 2 present,
    /// a newcomer with id 1 becomes 3. The list is re-sorted afterwards.
    /// </summary>
    public static void AddPlayer(FPlayer player)
    {
        if(player.isServiceBot){
            Debug.LogError("SERVICE BOT ADDED TO PLAYERS LIST!", player.gameObject);
            return;
        }
        if(FNetwork.Status <= FNetworkStatus.Client){
            if(players.FindIndex(delegate(FPlayer p){
                return p.id == player.id;
            }) >= 0){
                player.id		= players.Count;
            }
        }
		players.Add(player);
        SortPlayers();
	}
	/// <summary>
	/// Re-sorts and tells the game mode only when the player was actually in the list, so removing
	/// an unknown player has no effect.
	/// </summary>
	public static void RemovePlayer(FPlayer player)
	{
		if(players.Remove(player)){
            SortPlayers();
			if(gameMode != null){
				gameMode.RemovePlayer(player);
			}
        }
	}
    /// <summary>
    /// Above Client status, each human player's id becomes the index of its network owner in
    /// FNetwork.players, and IndexOf yields -1 if the owner is absent. All players are then sorted
    /// by ascending id.
    /// </summary>
    public static void SortPlayers()
    {
        if(FNetwork.Status > FNetworkStatus.Client){
            for(int i = 0; i < players.Count; i++){
                if(players[i].IsHumanPlayer){
                    players[i].id   = FNetwork.players.IndexOf(players[i].netView.Owner);
                }
            }
        }
        players.Sort((x0, x1) => x0.id.CompareTo(x1.id));
    }

	/// <summary>
	/// Looks up the named home and, if the local player already has a vehicle, assigns the home to
	/// it and raises OnVehicleAtBase. That call also records the spawn position and landing base
	/// id. Without a homes controller nothing changes apart from a log line.
	/// </summary>
	public static void SetGameModeStartPosition(string startPosName)
	{
        Debug.Log("GAMECONTROLLER SetGameModeStartPosition ");
		if(vehicleHomesController != null){
			actualPlayerHome		= vehicleHomesController.GetVehicleHome(startPosName);

            if(localPlayer != null && localPlayer.actualVehicle != null){
                localPlayer.actualVehicle.home  = actualPlayerHome;
                OnVehicleAtBase(actualPlayerHome, localPlayer.actualVehicle);
            }
        }else{
			Debug.Log("Hum... GameController  SetGameModeStartPosition  ERROR!");
		}
	}
    
#region UILer

    /// <summary>
    /// Toggles between the two states based on gamePaused.
    /// </summary>
    public static void PauseTrigger()
    {
        Debug.Log("PauseTrigger");
        if(gamePaused == false){
			PauseGame();
		}else{
			UnPauseGame();
		}
    }

	/// <summary>
	/// Returns early when already paused, so listeners are not told twice. Listeners receive 1 for
	/// paused. Time.timeScale is set to 0 only when the network is not running, so networked play
	/// keeps simulating while the GUI shows the pause.
	/// </summary>
	public static void PauseGame()
	{
		Debug.Log("MainController PauseGame gamePaused =  "+gamePaused);
		if(gamePaused == true){
			return;
		}
        gamePaused = true;
		OnGamePause(1);
		if(sceneGUIController != null){
			sceneGUIController.Pause(true);
		} else {
			Debug.LogError("PauseGame called but no gui to handle it is present..");
		}
		if(FNetwork.Running == false) {
			Time.timeScale = 0;
		}
	}

	/// <summary>
	/// Listeners receive 0. Time.timeScale is restored to 1 whether or not the network is running,
	/// which also covers the offline case where PauseGame had set it to 0.
	/// </summary>
	public static void UnPauseGame()
	{
		Debug.Log("MainController UnPauseGame gamePaused =  "+gamePaused);
		if(gamePaused == false){
			return;
		}
        gamePaused = false;
        if(sceneGUIController != null){
			sceneGUIController.Pause(false);
		} else {
			Debug.LogError("UnPauseGame called but no gui to handle it is present..");
		}
		OnGamePause(0);

		Time.timeScale = 1;
	}

    
    public static bool gamePaused;
#endregion

	public static void OnGamePause(int status)
	{
		if(onGamePause != null){
			onGamePause(status);
		}
	}

    public static float dbDecayPerMeter = 5.0f;
	public static List<FSoundEmitter> soundEmitters;
    public static List<FSoundEmitter> GetSoundEmitters()
    {
        return soundEmitters;
    }

    /// <summary>
    /// The list is created lazily because OnWillLoadLevel nulls it on every scene load. Duplicates
    /// are not filtered, and subscribers are notified only after the emitter is in the list.
    /// </summary>
    public static void AddSoundEmitter(FSoundEmitter tgt)
    {
        if(soundEmitters == null){
            soundEmitters       = new List<FSoundEmitter>();
        }
        soundEmitters.Add(tgt);
        if(onSoundEmitterAdd != null){
			onSoundEmitterAdd(tgt);
		}
    }


    /// <summary>
    /// Removes one occurrence of the emitter and raises no event; removing an unknown emitter or
    /// using a null list does nothing.
    /// </summary>
    public static void RemoveSoundEmitter(FSoundEmitter tgt)
    {
        if(soundEmitters != null && soundEmitters.Contains(tgt)){
            soundEmitters.Remove(tgt);
        }
    }
    public static float visionDecayPerMeter = 5.0f;
    public static List<FVisionEmitter> visionEmitters;
    public static List<FVisionEmitter> GetVisionEmitters()
    {
        return visionEmitters;
    }

    public static void AddVisionEmitter(FVisionEmitter tgt)
    {
        if(visionEmitters == null){
            visionEmitters       = new List<FVisionEmitter>();
        }
        visionEmitters.Add(tgt);
        if(onVisionEmitterAdd != null){
			onVisionEmitterAdd(tgt);
		}
    }

    public static void RemoveVisionEmitter(FVisionEmitter tgt)
    {
        if(visionEmitters != null && visionEmitters.Contains(tgt)){
            visionEmitters.Remove(tgt);
        }
    }

    public static FThrottleMode actualThrottleMode;
	/// <summary>
	/// Changes reported for any player other than the local one are ignored, so actualThrottleMode
	/// always tracks the local player.
	/// </summary>
	public static void OnThrottleModeChange(FThrottleMode id, FPlayer pl)
	{
        if(pl != localPlayer){
            return;
        }
		actualThrottleMode						= id;
		if(onThrottleModeChange != null){
			onThrottleModeChange(id);
		}
	}

    public static GameObject actualTarget;
    public static void SetTarget(GameObject tgt)
    {
        actualTarget = tgt;
        if(onSetTarget != null){
            onSetTarget(tgt);
        }
    }

    public static Camera actualGameCamera;
    public static FGameCamera actualFCamera;
	/// <summary>
	/// Reads the new active camera from cameraController, so cameraController and its actual camera
	/// must already be set when this runs. The wind audio is refreshed for the new camera before
	/// listeners are notified.
	/// </summary>
	public static void OnCameraChange(int id)
	{
		actualFCamera = cameraController.actualCamera;
        actualGameCamera = actualFCamera.GetMainCamera();
        if(actualGameCamera.gameObject != null){
            Debug.Log("GameController actualGameCameraactualGameCamera.gameObject = "+actualGameCamera.gameObject.name);
        }
		FMainAudioController.ReadWind();
		if(onCameraChange != null){
			onCameraChange(id);
		}
	}

    /// <summary>
    /// Adapters for callers that hold the emitter as an object. The cast throws if the object is
    /// not of the expected emitter type.
    /// </summary>
    public static void OnSoundEmitterAdd(object emitter)
    {
        AddSoundEmitter((FSoundEmitter)emitter);
    }

    public static void OnVisionEmitterAdd(object emitter)
    {
        AddVisionEmitter((FVisionEmitter)emitter);
    }

    /// <summary>
    /// A null home is logged and returned before listeners run. Only the local player's vehicle
    /// updates actualPlayerHome, the spawn position and the landing base id. Listeners are notified
    /// for every vehicle, including a null one.
    /// </summary>
    public static void OnVehicleAtBase(FVehicleHome bs, VehicleController vc)
    {
		if(Debug.isDebugBuild && vc != null && bs != null){ 
            Debug.Log("GameController OnVehicleAtBase "+bs.name+" vehicle : "+vc.gameObject.name);
        }
		if(bs == null){
			Debug.LogError("GameController OnVehicleAtBase with null vehicle home... ERROR");
			return;
		}
		if(vc != null && vc.player != null && vc.player.isLocal){
			vc.home = bs;
			actualPlayerHome		= bs;
			Transform rr			= bs.GetSpawnPosition(-1, null);
			// A null spawn point keeps the previously recorded lastSpawnPosition instead of
			// clearing it.
			if(rr != null){
				lastSpawnPosition	= rr;
			}
			lastLandingBaseId		= bs.homeId;
		}

        if(onVehicleAtBase != null){
            onVehicleAtBase(bs, vc);
        }
    }

    public static void OnVehicleLeftBase(FVehicleHome bs, VehicleController vc)
    {
		if(Debug.isDebugBuild && vc != null && bs != null){ 
            Debug.Log("GameController OnVehicleLeftBase "+bs.name+" vehicle : "+vc.gameObject.name);
        }
        if(onVehicleLeftBase != null){
            onVehicleLeftBase(bs, vc);
        }
    }
    /// <summary>
    /// A missing local player is only logged; the event is still raised.
    /// </summary>
    public static void OnLocalPlayerSpawned()
    {
        if(localPlayer == null){
            Debug.LogError("OnLocalPlayerSpawnedCalled, but no localPlayer has been assigned.....");
        }
        Debug.Log("GameController OnLocalPlayerSpawned");
        if(onLocalPlayerSpawned != null){
            onLocalPlayerSpawned();
        }
    }

    public static void PlayerDead(FPlayer pl)
    {
        if(onPlayerDead != null){
            onPlayerDead(pl);
        }
    }

    public static System.Action<VehicleController, FDamage> onVehicleDestroyed;
    public static void OnVehicleDestroyed(VehicleController vc, FDamage dmg)
    {
        if(onVehicleDestroyed != null){
            onVehicleDestroyed(vc, dmg);
        }
    }
    
    public static System.Action<FVehicleAddon> onVehicleAddonToggle;
    public static void OnVehicleAddonToggle(FVehicleAddon ad)
    {
        if(onVehicleAddonToggle != null){
            onVehicleAddonToggle(ad);
        }
    }
}
