#region cleaned usings
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using FNetExtensions;
#endregion

/// <summary>
/// Generic GameModeClass
/// A GameMode instance, provides utility for GameModes completition/end.
/// </summary>
public class FGameMode : MonoBehaviour
{
    /// <summary>
    /// 	The name referenced to this gameMode resource
    /// </summary>
    public					string	name;

    /// <summary>
    /// 	The description.
    /// </summary>
    public					string	description;

    /// <summary>
    /// 	Display Infos.
    /// </summary>
    public					FSingleDataInfo[]	displayInfo;

    /// <summary>
    /// 	Flag that set if we can load from FGameDataScenario or keep local scenario state.
    /// </summary>
    public					bool		allowScenarioSettings;

    /// <summary>
    /// 	Flag that set if we can really care about FGameData.coldFusionMode.
    /// </summary>
    public					bool		allowColdFusionMode;

    /// <summary>
    /// 	 Allowed scores.
    /// </summary>
    public					FGameModeStat[]		scores;

    // Camera modes

    /// <summary>
    /// 	The allowed cameras.
    /// </summary>
    public					string[]	allowedCameras;

    /// <summary>
    /// 	Reference to MainScore Id.
    /// </summary>
    public					int			mainScoreId;

    // PLayer definition

    /// <summary>
    /// 	Node containing the prototype to spawn for the local player
    /// 	May be null if we want to spawn the same vehicle of the current FGameData configuration
    /// </summary>
    public					FGameModePlayer	localPlayerPrototype;

    /// <summary>
    /// 	A flag that indicates that the entirety of the gamemode is critted on the local player
    /// </summary>
    public					bool		localPlayerCentric;

    /// <summary>
    /// 	A flag that indicates if the gamemode should override or not the current FGameData settings.
    /// </summary>
    public					bool		overrideGameDataScenarioSettings;

    /// <summary>
    /// 	Embedded scenario settings for loaded game mode.
    /// </summary>
    public					FScenarioSettings	scenarioSettings;

    /// <summary>
    /// 	Embedded GUI settings for game mode.
    /// </summary>
    public					FGameGUISettings	guiSettings;

    /// <summary>
    /// 	String reference to a success resource id (To load when winning)
    /// </summary>
    public					string		playerSuccessDisplayResource;

    /// <summary>
    /// 	String reference to a failed resource id (To load when failure)
    /// </summary>
    public					string		playerFailDisplayResource;

    #region FLOW
    // Binded with FGMInfo Save

    /// <summary>
    /// 	The save that will be modified on game mode completition for unlocking purposes.
    /// </summary>
    public				string		saveName;

    /// <summary>
    /// 	Value of the given save that will unlock this gamemode.
    /// </summary>
    public				int			completeSaveId;

    /// <summary>
    /// 	Flag that states if we really need to reload the gamemode on gamemode retry.
    /// </summary>
    public				bool		retryRequiresReload;

    /// <summary>
    /// 	Name of the reference position on load.
    /// </summary>
    public				string		startPositionName;

    /// <summary>
    /// 	Vehicle SpawnHome settings
    /// </summary>
    public				FVehicleHomeSpawnInfo[]		vehicleHomeSpawnSettings;

    /// <summary>
    /// 	Vehicle Addon Settings (Uses either the level addons or the vehicle state addons)
    /// </summary>
    public				FVehicleAddonMode				addonHandling;

    /// <summary>
    /// 	List of vehicle add_ons
    /// </summary>
    public				string[]						addonResourcesName;

    /// <summary>
    /// The gamemode background music handler.
    /// </summary>
    public				FGameModePlaylistManager		gameModeMusic;

    //			START PROCESS

    //Start lights

    /// <summary>
    /// 	Flag to use start lights (FStartLightsController)
    /// </summary>
    public				bool		useStartLights;

    /// <summary>
    /// 	A timer before start.
    /// </summary>
    public				FTimer		countdownTimer;

    /// <summary>
    /// Sometimes last longer then the gameTimer countdonw is (if we activing a countdown), so gameTimer actually holds the real Timeout value.
    /// 	The time (countdown) to wait in some gamemodes at the start, before start.
    /// </summary>
    public				float		startCountdownTimer = 3.0f;

    /// <summary>
    /// 	Set the timeout behaviour (true for timeout end the gamemode)
    /// </summary>
    public				bool		timeoutBehaviour;

    //		GAME PROCESS

    /// <summary>
    /// 	The game timer.
    /// </summary>
    public				FTimer		gameTimer;

    /// <summary>
    /// 	Should load saved door status?
    /// </summary>
    public				bool		loadDoorsStatus;

    /// <summary>
    /// 	If we load doorsStatus or not, we may want to open doors between games (for config unlock purpose?)
    /// </summary>
    public				bool		gameModeDoorsOnly;

    /// <summary>
    /// 	If we load doorsStatus or not, we may want to open doors between games (cheats?)
    /// </summary>
    public				bool		openAllDoors;

    /// <summary>
    /// 	List of doors to open for this gamemode (in addition of unlocks or not).
    /// </summary>
    public				List<FGameModeDoorInfo>	doorsToOpen;

    /// <summary>
    /// Show hints over doors haven't FGameModeDoorInfo associated in doorsToOpen?
    /// </summary>
    public				bool		showDoorHint;

    //			GAME END PROCESS

    /// <summary>
    /// 	Time to wait and keeping the game running, once the gamemode has completed.
    /// </summary>
    public				float			endGameWaitTime;

    /// <summary>
    /// 	Time to wait once the player comes back to landin base
    /// </summary>
    public				float			endScreenWaitTime = 4.0f;

    /// <summary>
    /// 	If this flag is set to true, player must come back to specified landing once he completes the GameMode.
    /// </summary>
    public				bool			requiresLandingForCompletition;

    /// <summary>
    /// 	If this flag is set to true, player needs to gather every checkpoints (requiring checkpoint behaviour).
    /// </summary>
    public				bool			requiresAllCheckpoints;

    /// <summary>
    /// 	Name of the landing base that will triger "isAtBase".
    /// </summary>
    public				string			landingBase;

    /// <summary>
    /// 	When player has gone through any scenario checkpoint, should we automatically end the gamemode?
    /// </summary>
    public				bool			endAtFinalCheckpoint;

    //		GAME OVER

    /// <summary>
    /// 	Time a player takes to get reset after a crash.
    /// </summary>
    public				float			playerDeadResetTime = 3.0f;

    /// <summary>
    /// 	The type of the game end.
    /// </summary>
    public				FGameModeEndType	endType;
    public				FGameModeEndType	endTypeFail;

    /// <summary>
    /// 	The number of players (To use with FGameModeEndType.NPlayers).
    /// </summary>
    public				int			nPlayers;

    /// <summary>
    /// 	Is time awarded and counted as score.
    /// </summary>
    public				bool		timeoutGameEnd;

    /// <summary>
    /// 	Flag used to get player "respawn" coordinate from checkpoint respawnVehicleHome.
    /// </summary>
    public				bool		allowLastCheckpointSpawn;

    /// <summary>
    /// 	Flag used to make players "save" position when running other vehicle infos.
    /// </summary>
    public				bool		allowVehicleHomeRecording;

    //		LIFES

    /// <summary>
    /// 	Flag used to limit lifes of each player.
    /// </summary>
    public				bool		limitLifes;

    /// <summary>
    /// 	Lifes of each player.
    /// </summary>
    public				int			playerLifes;
    #endregion

    //		COUNTDOWN

    /// <summary>
    /// 	The time between countdown values.
    /// </summary>
    public				float		startTimeoutTime;

    /// <summary>
    /// 	Display MissionInfos inside title dfPanel
    /// </summary>
    public				bool		startWithMissionInfos;

    /// <summary>
    /// 	Start GameMode after first mission info panel
    /// </summary>
    public				bool		startAfterMissionInfos;

    /// <summary>
    /// 	The mission infos.
    /// </summary>
    public				dfPanel[]	missionInfos;

    /// <summary>
    /// The game over panel content to display in case of game end for success.
    /// </summary>
    public				dfControl	gameEndScreenContentSuccess;

    /// <summary>
    /// 	The game end panel content to display in case of game end for fail.
    /// </summary>
    public				dfControl	gameEndScreenContentFail;

    /// <summary>
    /// The allow next mission.
    /// DEPRECATED
    /// </summary>
    public				bool		allowNextMission;

    /// <summary>
    /// 	The start log message.
    /// </summary>
    public				string		startConsoleMessage;

    /// <summary>
    /// Waiting for DFGUI support for custom objects in a panel, we have to do it from outside.
    /// 	Comic book panel text bubble message id.
    /// </summary>
    public				string		startBubbleMessage;

    //runtimes

    /// <summary>
    /// 	The players.
    /// </summary>
    public				List<FGameModePlayer>	players;

    /// <summary>
    /// 	The time left score per sec.
    /// </summary>
    public				float		timeLeftScorePerSec = 1.0f;

    /// <summary>
    /// 	Flag to set if the GameMode completed is set or not (Not done = FGameMode.failed = true)
    /// </summary>
    public				bool		checkpointsCompleted;

    #region runtime

    /// <summary>
    /// The is a flag the should be enabled if we want to debug game mode standalone from game flow.
    /// </summary>
    public				bool		debugStart;
    private				bool		hasEverStarted;
    public				bool		gameStarted;
    private				bool		eventsRegistered;

    /// <summary>
    /// 	Game Mode player on which the FGameModePlayer methods takes place.
    /// </summary>
    public				FGameModePlayer		localGMPlayer;

    /// <summary>
    /// 	The player names display.
    /// </summary>
    public				FGUIPlayerNameFloatingDisp[]		playerNamesDisp;
    /// <summary>
    /// 	The player names display prototype.
    /// </summary>
    public				GameObject	playerNamesDisp_prototype;

    /// <summary>
    /// 	Called when a player reaches a checkpoint.
    /// </summary>
    public				Action<FPlayer,int>				onCheckpointReached;

    /// <summary>
    /// 	Called when a coin is collected.
    /// </summary>
    public				Action							onCoinCollected;

    /// <summary>
    /// 	Called when the GameMode handles the completition of a player.
    /// </summary>
    public				Action<FGameModePlayer>			onPlayerCompletedGameMode;

    protected				FNetView	netView=null;
    #endregion
    /// <summary>
    /// 	Has the network the data required initially? (true when we receive EV_READY_FOR_MATCH event).
    /// </summary>
    protected			bool networkReady;
    /// <summary>
    /// 	Flag that indicates if the GameMode is finished or not.
    /// </summary>
    public				bool		gameEnded;
    /// <summary>
    /// 	The pre game mode start wait time.
    /// </summary>
    public				float		preGameModeStartWaitTime;
    /// <summary>
    /// 	Used with this.failed to know if player has a successful end.
    /// </summary>
    protected				bool		succeeded=false;
    /// <summary>
    /// 	The condition to avoid more than one game mode end (can happen in some gamemodes).
    /// </summary>
    protected				bool		gmCompletedLock=false;
    private				bool		firstPlayerFinished = false;
    private				float		firstPlayerFinishTime = 0.0f;
    /// <summary>
    /// 	The first player to finish.
    /// </summary>
    private				FPlayer		firstPlayerToFinish;
    /// <summary>
    /// 	The is the client retrying because we have connection errors?
    /// </summary>
    private				bool		networkRetrying=false;
    /// <summary>
    /// 	Are the clients done with assigning teams?
    /// </summary>
    private				bool		finishedAssigningTeams=false;

    /// <summary>
    /// 	The allow vehicle difficulty health setter
    /// 		Should as player gets a new vehicle, MainController.actualDifficulty be applied to vehicle.vehicleHealth.
    /// 		This must be set to false if you want a gamemode to be "difficulty neutral".
    /// </summary>
    public				bool		allowVehicleDifficultyHealthSetter = true;

    /// <summary>
    /// 	Wanted number of players.
    /// </summary>
    public				int			wantedPlayers = 1;

    /// <summary>
    /// 	Maximum number of players.
    /// </summary>
    public				int			maxPlayers = 1;

    /// <summary>
    /// 	Team used when no valid team is found.
    /// </summary>
    public				FTeamInfo	defaultTeam = new FTeamInfo();

    /// <summary>
    /// 	Teams available in this gamemode.
    /// </summary>
    public				FTeamInfo[]	playerTeams = new FTeamInfo[]{new FTeamInfo()};


    #region COIN TOTAL
    /// <summary>
    /// 	Should this GameMode gather FCoins in GameObject's childs?
    /// </summary>
    public				bool		gatherCoinsOnAwake;

    /// <summary>
    /// The total number of coins in this game mode.
    /// 	Total number of coins collected in this gamemode
    /// </summary>
    public				int			totalCoins;

    /// <summary>
    /// The number of collected coins.
    /// </summary>
    public				int			collectedCoins;

    /// <summary>
    /// The coins.
    /// </summary>
    public				List<FCoin>			coins;

    /// <summary>
    /// Generic objects that may interfer with GameModes.
    /// 	The generic objects.
    /// </summary>
    public				List<FGameModeGenericObject>	genericObjects;
    #endregion

    #region CHECKPOINT STUFF
    /// <summary>
    /// 	Sets all checkpoints visible or not.
    /// </summary>
    public				bool		allCheckpointsVisible;
    /// <summary>
    /// 	List of checkpoints, both valid for BioChallenges type gameMode and RaceManager laps. Should they be public and reference via serialized objects?
    /// </summary>
    public				List<FGameModeCheckpoint>	checkpoints;

    /// <summary>
    /// Runtime checkpoint we must reach.
    /// 	The target checkpoint Id
    /// </summary>
    public				int			actualCheckId;

    /// <summary>
    /// 	The next checkpoint Id.
    /// </summary>
    public				int			nextCheckId;

    #region GAME MODE EVENTS

    /// <summary>
    /// 	Various events requiring player (or vehicle) position.
    /// </summary>
    public				bool			requiresAllGMEvents;

    /// <summary>
    /// 	All events have been triggered.
    /// </summary>
    private				bool			gmEventsCompleted;

    /// <summary>
    /// 	The game mode events.
    /// </summary>
    public				FGameModeEvent[]			gameModeEvents;

    /// <summary>
    /// 	The actual GM event.
    /// </summary>
    public				FGameModeEvent				actualGMEvent;

    #endregion

    public enum NetEvent
    {
        ReadyToStartMatch,
    }

    protected virtual void HandleNetworkEvent(NetEvent eventId)
    {
        switch(eventId)
        {
        case NetEvent.ReadyToStartMatch:
            networkReady = true;
            break;
        default:
            // Any value other than ReadyToStartMatch only logs; subclasses that add events
            // override this method.
            Debug.LogError("Received unhandled eventId: " + eventId);
            break;
        }
    }
    #endregion
    /// <summary>
    /// Show destroy log messages
    /// </summary>
    public virtual void PrepareDestroy()
    {
    }

    public string gameDataPath = FGameData.gameDataPath;

    public static string checkpointsDataPath = "GameModes/GameModeProps/Checkpoints";
    public static string coinsDataPath = "GameModes/GameModeProps/Coins";

    /// <summary>
    /// Register events in a safe way.
    /// </summary>
    public void RegisterEvents()
    {
        // Guard so Awake and later calls can both register without adding each handler twice.
        if(eventsRegistered)
        {
            return;
        }

        GameController.onVehicleAtBase			+= VehicleAtBase;
        GameController.onPlayerDead				+= PlayerDead;
        GameController.onVehicleDestroyed		+= VehicleDestroyed;
        GameController.onGameModeDestroy		+= PrepareDestroy;

        MainController.onWillLoadScene			+= WillChangeScene;

        FLoginManager.evt_PlayerLoggedIn		+= PlayerLoggedIn;

        FNetworkEvents.onDisconnected			+= NetworkDisconnect;
        // A missing view is logged but the remaining events are still registered, so offline play
        // works.
        if(netView != null)
        {
            netView.OnNetworkEvent				+= HandleRawNetworkEvent;
        }
        else
        {
            Debug.LogError("No network view for game mode : " + this);
        }

        FNetworkEvents.onRematch				+= OnNetworkRematch;

        eventsRegistered = true;
    }

    /// <summary>
    /// De register events in a safe way.
    /// </summary>
    public void DeRegisterEvents()
    {
        // Paired with RegisterEvents; unsubscribing only when registered keeps a second call
        // harmless.
        if(!eventsRegistered)
        {
            return;
        }

        GameController.onVehicleAtBase			-= VehicleAtBase;
        GameController.onPlayerDead				-= PlayerDead;
        GameController.onVehicleDestroyed		-= VehicleDestroyed;
        GameController.onGameModeDestroy		-= PrepareDestroy;

        MainController.onWillLoadScene			-= WillChangeScene;

        FLoginManager.evt_PlayerLoggedIn		-= PlayerLoggedIn;

        if(netView != null)
        {
            netView.OnNetworkEvent				-= HandleRawNetworkEvent;
        }
        FNetworkEvents.onDisconnected			-= NetworkDisconnect;
        FNetworkEvents.onRematch				-= OnNetworkRematch;

        eventsRegistered = false;
    }

    /// <summary>
    /// Called when the FGameMode component is being destroyed.
    /// Is removing all pending delegates, this is ok, cause the
    /// level will get destroyed soon after this.
    /// </summary>
    public virtual void OnDestroy()
    {
        PrepareDestroy();
        DeRegisterEvents();
        onCheckpointReached = null;
        onCoinCollected = null;
        onPlayerCompletedGameMode = null;

        // Only clears the global reference if it still points here, so a newer game mode set in
        // the meantime is kept.
        if(GameController.gameMode == this)
        {
            GameController.gameMode = null;
        }

        StopAllCoroutines();
    }

    /// <summary>
    /// Setup a FGameMode, by running FGameModeCheckpoints, and FCoins setup.
    /// Also got the ability to gatherCoinsOnAwake
    /// </summary>
    public virtual void Awake()
    {
        // The view is fetched before registration because RegisterEvents subscribes to its network
        // events.
        netView = this.GetFrozenNetView();

        RegisterEvents();

        //sets the actual game mode
        GameController.gameMode = this;
        //Gather coins
        if(gatherCoinsOnAwake)
        {
            GatherCoins();
        }
        SetupDisplayInfos();
        GameController.OnGameModeLoaded(this);
    }

    /// <summary>
    /// Ons the change level.
    /// </summary>
    public void WillChangeScene()
    {
        if (GameController.localPlayer != null)
        {
            GameController.localPlayer.AbandonVehicle(false);
        }
    }

    /// <summary>
    /// Apply scenario settings of current gamemode (If overrideGameData is true)
    /// Or set proper settings relative to FGameData.instance.sceneData.scenario
    /// </summary>
    public virtual void ApplyScenarioSettings()
    {
        Debug.Log("Apply Weather Settings");

        if(overrideGameDataScenarioSettings)
        {
            // When overriding, the embedded settings replace the shared ones, so later code sees
            // this game mode's values.
            MainController.scenarioSettings = scenarioSettings;
        }

        if(MainController.scenarioSettings != null)
        {
            // A helicopter starts at the level's helipad.
            if(!string.IsNullOrEmpty(MainController.scenarioSettings.startingHeliPad) && FGameData.actualVehicle != null && FGameData.actualVehicle.vehicleType == FVehicleType.Heli)
            {
                startPositionName = MainController.scenarioSettings.startingHeliPad;
            }
            MainController.scenarioSettings.ApplyDaytime();
            MainController.scenarioSettings.ApplyWeatherSettings();

            FGeneralSetup nullCheckedOptions = MainController.scenarioSettings.gameModeSetup;
            if(nullCheckedOptions != null)
            {
                ParseLevelOptions(nullCheckedOptions);
            }
        }
    }

    /// <summary>
    /// Url or (for now) text blob to display at mission end.
    /// </summary>
    public virtual void SetupDisplayInfos()
    {
    }

    /// <summary>
    /// Gets the resource.
    /// </summary>
    /// <returns>
    /// The resource.
    /// </returns>
    public virtual FSingleDataInfo[] GetDisplayInfos()
    {
        return displayInfo;
    }

    #region Coroutine setup

    /// <summary>
    /// The start procedure.
    /// </summary>
    /// <returns>
    /// The start procedure.
    /// </returns>
    public virtual IEnumerator FirstRunSetup()
    {
        yield break;
    }

    /// <summary>
    /// Apply GUISetup from gamemode, its gui behaviour should be specific.
    /// </summary>
    protected void _GUISetup()
    {
        GameController.sceneGUIController.SetupWithConfig(guiSettings);

        GUISetup();
    }

    /// <summary>
    /// The GameMode GUI Setup which can be overriden from children controllers.
    /// </summary>
    public virtual void GUISetup()
    {
        FGUIStatusDisplayType[] toDisplay = new FGUIStatusDisplayType[]
        {
            FGUIStatusDisplayType.Battery,
            FGUIStatusDisplayType.Health
        };

        if (GameController.sceneGUIController != null && GameController.sceneGUIController.statusBar != null)
        {
            GameController.sceneGUIController.SetupStatusBar(toDisplay);
        }
    }

    /// <summary>
    /// Gets the main score which is used on GameModeEnd.
    /// </summary>
    /// <returns>
    /// The main score.
    /// </returns>
    public virtual FGameModeStat GetMainScore()
    {
        // A negative mainScoreId passes this check and would index out of range; only the upper
        // bound is tested.
        if(scores != null && mainScoreId < scores.Length)
        {
            return scores[mainScoreId];
        }

        return null;
    }
    #endregion


    /// <summary>
    /// Restore some state of the Level from the options object Parsed
    /// The Root object is "GameModeSetup"
    /// Therefore it needs to be called from the various parents.
    /// </summary>
    /// <param name='nullCheckedOptions'>
    /// Options.
    /// </param>
    protected virtual void ParseLevelOptions(FGeneralSetup nullCheckedOptions)
    {
        nullCheckedOptions.Get("Max Players", ref wantedPlayers);
        // The clamp floor is 2, so a setup asking for 1 player still gets 2; if maxPlayers is
        // below 2, Mathf.Clamp returns 2 regardless of the ceiling.
        wantedPlayers = Mathf.Clamp(wantedPlayers, 2, maxPlayers);
    }

    /// <summary>
    /// MainSetup is used from GameController to  that all the level controllers are instantiated.
    /// Specially for networked games, it has the responsability to setup the Fplayer locally, which will be propagated afterwards by GameController
    /// </summary>
    /// <returns>
    /// The setup.
    /// </returns>
    public IEnumerator MainSetup()
    {
        Debug.Log("FGameMode MainSetuP");

        ScoresSetup();

        // set pre-loaded  scenario settings (from FGameData.instance.sceneData.scenario)
        // we probably have to check overrideGameDataScenarioSettings now and allowScenarioSettings
        // because if the flag is set to true, we still need to set other flags and the weather settings like normal
        ApplyScenarioSettings();

        // Input stays locked through setup and the countdown, until PreGameModeStart unlocks it.
        MainController.inputController.playerInputLock = true;

        // handle vehicle home settings
        if(vehicleHomeSpawnSettings != null)
        {
            for(int i=0; i<vehicleHomeSpawnSettings.Length; i++)
            {
                vehicleHomeSpawnSettings[i].Apply();
            }
        }

        // Reset so a retried match can complete again.
        gmCompletedLock = false;

        // Timeout behaviour is copied before the timer is handed to GameController and reset
        // below.
        gameTimer.hasTimeout = timeoutBehaviour;
        Reload();
        SetupTeams();
        VehicleAddonSetup();

        // The GUI controller may load after this coroutine starts, and the GUI setup and coin
        // display below need it.
        while(GameController.sceneGUIController == null)
        {
            yield return null;
        }

        GameController.timer = gameTimer;
        gameTimer.TimerReset();

        _GUISetup();

        if(GameController.cameraController != null)
        {
            GameController.cameraController.SetAllowedCameras(allowedCameras, -1);
        }

        checkpointsCompleted = false;
        gameStarted = false;
        succeeded = false;

        // AI will setup with some delay on this method
        ResetPlayers();

        SetupLocalPlayer();
        SetupAIPlayers();

        // instantiate vehicle for local & AI players
        SpawnPlayers();

        // Scores are copied from the template only after players exist, since the reset walks the
        // player list.
        ResetScores();

        if(totalCoins > 0)
        {
            GameController.sceneGUIController.coinDisplay.ResetVal(totalCoins);
        }

        CheckpointSetup();

        GameController.GameModeMainSetup();
        UpdateLocalPlayerScore();

        // Two frames are waited so setup from GameModeMainSetup settles before the start panel
        // hides the loading screen.
        yield return null;
        yield return null;

        ShowStartGUI();
    }

    /// <summary>
    /// Scores the setup.
    /// </summary>
    protected virtual void ScoresSetup()
    {
    }

    public virtual void ShowStartGUI()
    {
        if(Debug.isDebugBuild) Debug.Log("FGameMode >>>>>>>>>>>>>ShowStartGUI<<<<<<<<<<<<<<<<<");

        if(MainController.persistantGUI != null)
        {
            MainController.persistantGUI.HideLoadingScreen();
            MainController.persistantGUI.HideLogoScreen();
        }

        GameController.sceneGUIController.ShowStartPanel();
    }

    /// <summary>
    /// Apply proper abstract behavior of a GameMode vehicle.
    /// </summary>
    public virtual void UpdateLocalPlayerScore()
    {
        // scores must not be null here; unlike GetMainScore this loop has no null check.
        for(int i=0; i<scores.Length; i++)
        {
            // Consider they all should update display "display(type, current, max)" from their own stats, but we could too
            // I think the FGUI_MissionDispDuoStats.StatDisplay() method is still too confusing, use "Show[Count/Timer/Remaining]"
            scores[i].UpdateLocalPlayerScore();
        }
    }

    /// <summary>
    /// Vehicle setup used for AddOneModes
    /// </summary>
    public virtual void VehicleAddonSetup()
    {
        switch(addonHandling)
        {
        case FVehicleAddonMode.Player:
            // do nothing
            break;

        case FVehicleAddonMode.GameMode:

            // vehicleSetup is read, changed and written back, so the change holds whether it is a
            // struct or a class.
            FVehicleSetup vs = MainController.localPlayer.vehicleSetup;
            vs.vehicleAddons = addonResourcesName;
            MainController.localPlayer.vehicleSetup = vs;
            break;

        default:
            break;
        }
    }

    /// <summary>
    /// Start the setup procedure.
    /// </summary>
    public virtual void Start()
    {
        StartCoroutine(FirstRunSetup());

        if(debugStart)
        {
            StartCoroutine(DebugStart());
        }
    }

    /// <summary>
    /// Debug Start used when skipping GameController.
    /// </summary>
    /// <returns>
    /// The start.
    /// </returns>
    public IEnumerator DebugStart()
    {
        // The debug path waits for GameController start status 3 before running the normal
        // pre-start.
        while(GameController.startStatus < 3)
        {
            yield return null;
        }
        yield return StartCoroutine(PreGameModeStart());
    }

    /// <summary>
    /// only update GUI if game is started
    /// </summary>
    public virtual void Update()
    {
        if(gameStarted)
            UpdatePlayers();
        UpdateGUI();
    }

    /// <summary>
    /// Takes FGameModeStat on GameUpdate, one the GameMode has started.
    /// </summary>
    public virtual void UpdateGUI()
    {
    }

    /// <summary>
    /// Processes the stats.
    /// </summary>
    public virtual void UpdatePlayers()
    {
        if(players != null)
        for(int i=0; i<players.Count; i++)
        {
            // is always working instad of overriden
            players[i].ProcessStats();
        }
    }

    /// <summary>
    /// Stats Setup.
    /// </summary>
    public virtual void PlayersStart()
    {

        if(players != null)
        for(int i=0; i<players.Count; i++)
        {
            players[i].ResetStats();
        }
    }

    #region Start Position Sets

    /// <summary>
    /// Sets the start position.
    /// </summary>
    public virtual void SetStartPosition()
    {
        if(startPositionName != null)
        {
            GameController.SetGameModeStartPosition(startPositionName);
        }
        else
        {
            Debug.LogWarning("FGameMode SetStartPosition    ERROR startPositionName is null");
        }
    }

    /// <summary>
    /// Sets the start positions.
    /// </summary>
    public virtual void SetStartPositions()
    {
        SetStartPosition();
    }
    #endregion

    private void HandleRawNetworkEvent(FNetEvent obj)
    {
        // The raw event method number is cast straight to NetEvent, so sender and receiver must
        // share the enum order.
        NetEvent ev = (NetEvent)obj.Method;
        HandleNetworkEvent(ev);
    }
    #region Player Name Display (Floating over cars)


    /// <summary>
    /// Sets up the player names display.
    /// </summary>
    protected virtual void ProcessPlayerNamesDisp()
    {
        if(playerNamesDisp_prototype != null)		// our prototype GameObject with a FGUIPlayerNameFloatingDisp component on it
        {
            // if there are already some instances of FGUIPlayerNameFloatingDisp
            if(playerNamesDisp != null && playerNamesDisp.Length >0)
            {
                // destroy them
                for(int i=0; i<playerNamesDisp.Length; i++)
                {
                    GameObject.Destroy(playerNamesDisp[i].gameObject);
                }
            }

            // One name display is created for each player in the list at this point.
            playerNamesDisp = new FGUIPlayerNameFloatingDisp[players.Count];

            for(int i=0; i<playerNamesDisp.Length; i++)
            {
                playerNamesDisp[i] = ((GameObject) GameObject.Instantiate(playerNamesDisp_prototype)).GetComponent<FGUIPlayerNameFloatingDisp>();

                if(playerNamesDisp[i] != null)
                {
                    playerNamesDisp[i].transform.parent = transform;
                }
                else
                {
                    Debug.LogError("FGAmeMode PRocessPLayerNamesDisp   ERRROR no prototype instantiated", this);
                }

                playerNamesDisp[i].SetPlayer(players[i]);
            }
        }
    }
    #endregion

    #region GAMEMODE DOORS
    /// <summary>
    /// Setup doors at the very beginning of the gamemode.
    /// </summary>
    public virtual void DoorsSetup()
    {
        if (GameController.doorController == null)
        {
            Debug.LogWarning("FGameMode DoorsSetup FAIL no doorController");
            return;
        }

        // close all doors before even thinking
        GameController.doorController.CloseAllDoors();
        GameController.doorController.SetupHints(showDoorHint);

        // open them all depending on loadDoorsStatus flag
        if(openAllDoors)
        {
            // openAllDoors skips saved status and the doorsToOpen list entirely.
            GameController.doorController.OpenAllDoors();
        }
        else
        {
            // should we use doors saved state or not?
            if(loadDoorsStatus)
            {
                GameController.doorController.LoadDoorsStatus();
            }

            // we have door settled for a specific Gamemode,
            if(doorsToOpen != null && doorsToOpen.Count > 0)
            {
                GameController.doorController.OpenDoors(doorsToOpen);
            }
        }
    }
    #endregion

    /// <summary>
    /// The start procedure (This must be renamed or it might causing messy statuses on misc objects).
    /// This one is automatically called from GameController after finding the proper gamemode.
    /// Method FirstRunSetup() will and should be called automatically also by Unity.
    /// </summary>
    /// <returns>
    /// The pre game mode start.
    /// </returns>
    public virtual IEnumerator PreGameModeStart()
    {
        // handle networked games syncing here
        if((int)FNetwork.Status >= (int)FNetStatus.ConnectedDataSetup)
        {
            allowNextMission = false;
            float timeout = 60;
            if(Debug.isDebugBuild) Debug.Log(string.Format("GameMode: Waiting all players to load scenario... (timeout: {0})", timeout));
            GameController.sceneGUIController.ToggleGeneralLoadingScreen(true, "Waiting for players");
            // The wait ends either when the status reaches Ready or when it drops below
            // ConnectedDataSetup, which is what a disconnect causes.
            while((int)FNetwork.Status >= (int)FNetStatus.ConnectedDataSetup && (int)FNetwork.Status < (int)FNetStatus.Ready)
            {
                // wait for scenario loaded
                yield return null;
                timeout -= Time.unscaledDeltaTime;
                // After the timeout, Disconnect is called on every following frame until the
                // status falls out of the waited range.
                if(timeout <= 0)
                {
                    FNetwork.Disconnect();
                }
            }

            timeout = 60;
            if(Debug.isDebugBuild) Debug.Log(string.Format("GameMode: Waiting all players to have vehicle... (timeout: {0})", timeout));
            // This loop has no exit from a disconnect other than the vehicle check itself becoming
            // true, so it relies on that check after Disconnect.
            while(!GameController.AllPlayersNotExcludedHaveVehicle)
            {
                // wait for all "non-excluded" players to have a vehicle
                yield return null;
                timeout -= Time.unscaledDeltaTime;
                if(timeout <= 0)
                {
                    FNetwork.Disconnect();
                }
            }

            // create gamemode players
            int count =  GameController.players.Count;
            FPlayer pl = null;
            for (int i = 0; i < count; i++)
            {
                pl = GameController.players[i];
                if (pl != null)
                {
                    AddPlayer(pl);
                }
            }

            // wait for network sync
            bool syncd = false;
            // The sync coroutine reports success through the callback; syncd stays false if the
            // callback never runs, which is handled as an error.
            yield return StartCoroutine(FNetwork.Sync(delegate(long token, bool _syncd)
                {
                    syncd = _syncd;
                }));
            GameController.sceneGUIController.ToggleGeneralLoadingScreen(false, "Loading...");

            if(!syncd)
            {
                Debug.LogError("GameMode: Errors during sync");
                FNetwork.Disconnect();
            }
        }

        // The server assigns teams and tells clients by RPC; clients reset their flag here and
        // then wait for that RPC below.
        SpawnPlayers_Newtork();

        if(!FNetwork.IsServer)
        {
            if(Debug.isDebugBuild) Debug.Log("GameMode: Witing for teams to be assigned.");
            // Clients stay here until FinishedAssigningTeams runs, either from the server RPC or
            // from SpawnPlayers.
            while(!finishedAssigningTeams)
            {
                yield return null;
            }
        }

        ResetScores();

        SetStartPositions();

        GameController.sceneController.GameModeReady();

        if(GameController.timer != null)
        {
            GameController.timer.TimerReset();
        }
        else
        {
            Debug.LogError("FgamMode Timer is null, wtf ?");
        }

        if(GameController.localPlayer == null)
        {
            Debug.LogError("FGameMode  ERROR !! would love to start, but no local player is assigned..");
            yield break;
        }
        gameEnded=false;
        if(limitLifes)
        {
            GameController.localPlayer.lifes = playerLifes;
        }
        GameController.localPlayer.score = 0f;
        collectedCoins = 0;

        // enable player controller
        MainController.inputController.playerInputLock = false;
        // Input is unlocked but vehicles stay locked until GameModeStart releases them at the end
        // of the countdown.
        GameController.playerVehicleLock=true;

        // always false for now
        checkpointsCompleted	= false;

        // setup doors from game mode settings
        DoorsSetup();

        // Sync the start of the Game in the case we're in a Ghost race
        if((int)FNetwork.Status >= (int)FNetStatus.ConnectedDataSetup)
        {
            int count =  GameController.players.Count;
            FPlayer pl = null;
            for (int i = 0; i < count; i++)
            {
                pl = GameController.players[i];
                if (pl != null && pl.isNetworkLocal)
                {
                    pl.NetworkReady(true);
                }
            }

            if(Debug.isDebugBuild) Debug.Log("GameMode: Waiting all players to be ready");
            while(!GameController.AllPlayersNotExcludedAreReady)
            {
                yield return null;
            }


            if(FNetwork.IsServer)
            {
                if(netView == null)
                {
                    // A networked match needs the view to send ReadyToStartMatch; without it
                    // clients would wait for ever.
                    throw new UnityException("GameModes must have a FNetView in order to be able to support network matches!");
                }

                if(Debug.isDebugBuild) Debug.Log("[DEBUG] GAME MODE IS STARTING NETWORK MATCH!!");

                if(!netView.Event((int)NetEvent.ReadyToStartMatch))
                {
                    Debug.LogError(this + " COULD NOT SEND READY TO START MATCH EVENT!");
                }

                // Half the average ping is waited on the server after sending the ready event, so
                // server and clients start their countdowns at roughly the same moment; with a 120
                // ms average the server waits 60 ms.
                float avgPing = FNetwork.AveragePing / 2.0f;
                if(Debug.isDebugBuild) Debug.Log(string.Format("<b>AVERAGE PING:</b> {0}", avgPing));

                // Clients leave their wait loop only when the ReadyToStartMatch event arrives, so
                // this delay is the server's share of the same start.
                yield return StartCoroutine(FTools.FWaitForSeconds(avgPing));
            }
            else
            {
                // This should be client code only
                if(Debug.isDebugBuild) Debug.Log("[DEBUG] WAITING NETWORK READY");
                while(networkReady == false)
                {
                    yield return null;
                }
            }

            if(Debug.isDebugBuild) Debug.Log(string.Format("[DEBUG] <b>NETWORK GAME <u>STARTING</u>!</b> {0}", FNetTools.PreciseUniversalDate));
        }

        // init player names disp
        ProcessPlayerNamesDisp();

        yield return StartCoroutine(FTools.FWaitForSeconds(preGameModeStartWaitTime));

        FinalizePreGameModeStart();
    }

    /// <summary>
    /// The actual start to be called from child controllers.
    /// Starts a timer, waits for camera target, then GameModeStart()
    /// </summary>
    protected virtual void FinalizePreGameModeStart()
    {
        // A nonzero countdown uses either the start lights or an FTimer; both call GameModeStart
        // when done.
        if(startCountdownTimer != 0)
        {
            if(GameController.startLightsController != null && useStartLights)
            {
                GameController.startLightsController.StartProcedure(startCountdownTimer, GameModeStart);
            }
            else
            {
                // A new timer is made each start so leftover time from a previous run is not added
                // to.
                countdownTimer = new FTimer();
                // maybe this pattern should be applied to the other object timers instead of using percentages
                countdownTimer.AddRemainingTime(startCountdownTimer);
                countdownTimer.SetTimeoutAction(GameModeStart);
                countdownTimer.hasTimeout = true;
                countdownTimer.TimerStart();
                StartCoroutine(countdownTimer.TimerUpdateCoroutine());
                StartCoroutine(this.CountdownTimerDisplay());
            }
        }
        else
        {
            // A zero countdown still delays GameModeStart by half a second rather than starting in
            // the same frame.
            FMonoTools.FInvoke(GameModeStart, 0.5f);
        }

        // this is not a godlike issue, at some point, AI's are starting to crash
        // seems to work well, find out why they crash. I think the physic is
        // going sleep if player or AI is stopped from too long
        if(GameController.localPlayer.actualVehicle != null)
        {
            GameController.localPlayer.actualVehicle.CReset();
        }

        GameController.PreGameModeStart();
        hasEverStarted = true;
    }

    /// <summary>
    /// Count down 4 messages on GUI, using timer elapsedtime.
    /// </summary>
    public IEnumerator CountdownTimerDisplay()
    {
        // The displayed count is rounded, so a 2.6 second timer shows 3, 2, 1 while the real
        // timeout fires at 2.6 seconds.
        int cntTime = Mathf.RoundToInt(startCountdownTimer);

        for(int i=cntTime; i>0; i--)
        {
            GameController.sceneGUIController.PrintDynamicMessage(string.Empty + i, false);
            yield return StartCoroutine(FTools.FWaitForSecondsRegular(1));
        }
        GameController.sceneGUIController.PrintDynamicMessage("GO ! ", true);
        yield break;
    }

    /// <summary>
    /// 	To call when this gamemode is entering mission infos (it's no longer needed to keep MainController.OPEN_TITLE_PANEL)
    /// </summary>
    public virtual void MissionInfosRead()
    {
        if(startAfterMissionInfos)
            StartCoroutine(PreGameModeStart());
    }

    /// <summary>
    /// Starts the game mode gameplay.
    /// </summary>
    public void GameModeStart()
    {
        if(Debug.isDebugBuild) Debug.Log(string.Format("[DEBUG] <b>GameModeStart!</b> @ {0}", FNetTools.PreciseUniversalDate));
        gmEventsCompleted=false;
        GameController.GameModeStart();

        GameController.localPlayer.godMode = false;

        GameController.playerVehicleLock = false;

        TogglePlayerVehicles(true);

        // The game timer starts only here, after the countdown, so countdown time is not counted
        // as play time.
        GameController.timer.StartTimerCO(startTimeoutTime);

        SetActualCheckpoint(0, localGMPlayer);
        FMainAudioController.TogglePlayerSounds(true);
        FMainAudioController.ToggleLayer(FAudioLayer.Engines, true);

        PublicStart();

        GameModeMusicStart();

        // Send this messaege as a common player log message.
        // FPlayer players register themselves for console comunications
        if(startConsoleMessage != null && startConsoleMessage.Length > 0)
        {
            FConsole.LogGameMode(startConsoleMessage);
        }

        if(!string.IsNullOrEmpty(startBubbleMessage))
        {
            GameController.sceneGUIController.comicBubble.ShowBubble(startBubbleMessage, null, 5f, null);
        }

        PlayersStart();
        // Setting this last means Update starts processing player stats only after every start
        // step has run.
        gameStarted = true;
    }

    /// <summary>
    /// Start the gamemode music.
    /// </summary>
    public virtual void GameModeMusicStart()
    {
        if(gameModeMusic != null)
        {
            gameModeMusic.GameModeStart();
        }
        else
        {
            Debug.LogError("There's not even one fucking gameModeMusic here, hence i won't start a jesus!!!!!");
        }
    }

    /// <summary>
    /// To be called when you want to take double start actions (You need to know what you're doing).
    /// </summary>
    public virtual void PublicStart()
    {
        Debug.Log("Gamemode PublicStart");
    }


    #region GameModeEnd

    /// <summary>
    /// this method starts showing the gamemode endpanel
    /// called when all players with handlecompletion=true end the gamemode

    /// <pre>
    /// <u>Ends the game mode.</u>
    ///
    /// BIO Challenges
    ///          Level is competted if all human player reach the landing after going through all checkpoints.
    ///          If at least one player went out the checkpoints and went back to the landing, it can be considered as giving up and failed the mission.
    /// 
    /// STT RACE 2.0
    /// </pre>
    /// </summary>
    public virtual void GameModeEnd()
    {
        Debug.LogWarning("GameModeEnd");
        gameEnded				=				true;
        GameController.GameModeEnded();
        ComputeGeneralScores();
        FAccountsManager.sharedManager.SyncOnlineAccountProgress(null);
    }

    public virtual void UnlockProgress()
    {
        string unlockSaveName = saveName;

        // Arcade physics progress is saved under its own key, so the two modes unlock separately.
        if(MainController.arcadePhysics)
        {
            unlockSaveName +=MainController.arcadeModeSuffix;
        }

        int alreadyUnlocked = FPlayerPrefs.GetInt(unlockSaveName, true);

        // Progress only moves forward; a lower completeSaveId never overwrites a higher saved
        // value.
        if(alreadyUnlocked < completeSaveId)
        {
            FPlayerPrefs.SetInt(unlockSaveName, completeSaveId, true, LorsaVex.GameDatumMergeCondition.Always);
        }
    }

    /// <summary>
    /// GameMode should implement score display/save method for local player
    /// </summary>
    public virtual void HandleScore()
    {
    }

    /// <summary>
    /// Local player has completed this GameMode.
    /// When called, he may redirected to GameControllerr.onGameEnd
    /// </summary>
    public virtual void LocalPlayerCompletedGameMode()
    {
        // After the match has ended, a late local completion neither changes success nor unlocks
        // progress.
        if(gameEnded)
        {
            return;
        }
        Debug.Log("LocalPlayerCompletedGameMode");
        succeeded=true;
        GameController.localPlayer.godMode = true;
        GameController.timer.StopTimeout();

        if(gameModeMusic != null)
        {
            gameModeMusic.GameModeSuccess();
        }

        // if we are in single player only
        if(FNetwork.Status >= FNetStatus.ConnectedDataSetup)
        {
            // No mark for MP
        }
        else
        {
            // for backward compatibility and without cloud
            UnlockProgress();
        }

        LocalPlayerGameCompletedGUIDisplay();
    }

    /// <summary>
    /// Do the default display after game mode completion.
    /// nullCheckedOptions method should probably be overriden
    /// </summary>
    public virtual void LocalPlayerGameCompletedGUIDisplay()
    {
        FConsole.LogGameMode("Congratulations !");
        GameObject res;
        res=null;
        if(!string.IsNullOrEmpty(playerSuccessDisplayResource))
        {
            res = Resources.Load(playerSuccessDisplayResource) as GameObject;
        }

        if(PlayerHasScores(localGMPlayer))
        {

            // The main score is read by mainScoreId from the player's list, which must hold at
            // least that many entries.
            GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Congratulations !", null, res, Color.yellow, localGMPlayer.scores[mainScoreId].GetFormatted(), string.Empty);
        }
        else
        {
            GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Congratulations !", null, res, Color.yellow, null, string.Empty);
        }
    }

    /// <summary>
    /// Determines whether this player has scores the specified pl.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance has scores the specified pl; otherwise, <c>false</c>.
    /// </returns>
    /// <param name='pl'>
    /// If set to <c>true</c> pl.
    /// </param>
    public virtual bool PlayerHasScores(FGameModePlayer pl)
    {
        if(pl.scores != null && pl.scores.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Local player failed this GameMode.
    /// When called, he may redirected to LocalPlayerFailedGameModeGUIDisplay if gamemode has been set for it.
    /// </summary>
    public virtual void LocalPlayerFailedGameMode()
    {
        if(Debug.isDebugBuild) Debug.Log("LocalPlayerFailedGameMode");
        succeeded=false;

        if(gameModeMusic != null)
        {
            gameModeMusic.GameModeFailed();
        }

        LocalPlayerFailedGameModeGUIDisplay();
    }

    /// <summary>
    /// Do the default display after game mode failure.
    /// nullCheckedOptions method should really be overriden
    /// </summary>
    public virtual void LocalPlayerFailedGameModeGUIDisplay()
    {
        GameObject res;
        res=null;
        if(!string.IsNullOrEmpty(playerFailDisplayResource))
        {
            res = Resources.Load(playerFailDisplayResource) as GameObject;
        }
        // Unlike the success display, this checks the index and entry before reading the main
        // score.
        if(mainScoreId >= 0 && localGMPlayer.scores.Count > mainScoreId && localGMPlayer.scores[mainScoreId] != null)
        {
            GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Failure!", null, res, Color.yellow, localGMPlayer.scores[mainScoreId].GetFormatted(), string.Empty);
        }
        else
        {
            Debug.LogWarning("LocalPlayerFailedGameModeGUIDisplay   scores are not configured..");
            GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Failure!", null, res, Color.yellow, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// Player failed GameMode
    /// </summary>
    /// <param name='pl'>
    /// FPlayer
    /// </param>
    public virtual void PlayerFailedGameMode(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        if(tmpPl != null)
        {
            tmpPl.hasFailedGM = true;
        }

        // Both branches act the same: only a local player's failure ends the match here.
        if(localPlayerCentric && pl.isLocal)
        {
            GameModeCompleted(pl);
        }
        else if(pl.isLocal)
        {
            GameModeCompleted(pl);
        }
    }

    /// <summary>
    /// Game Mode Completed 
    /// </summary>
    /// <param name='player'>
    /// Player that completed the game
    /// </param>
    public virtual void GameModeCompleted(FPlayer player)
    {
        Debug.LogWarning("FGameMode GameModeCompleted By    " + ((player.PlayerName) + "  gmCompletedLock " + gmCompletedLock));

        // Completion can be reached from several paths (N players, all players, timeout, team
        // end), so only the first call runs the end procedure.
        if(gmCompletedLock)
        {
            return;
        }
        // The lock is set before any scheduling so a re-entrant call from the invoked methods
        // returns at once.
        gmCompletedLock = true;
        Debug.LogWarning("GameModeCompleted  " + ((player.PlayerName)));

        // Cancelling the pending NPlayers timeout here keeps GameModeCompleted from running a
        // second time; the lock below would reject it anyway.
        CancelInvoke("GameModeCompletedWaitTimeExpired");
        Invoke("GameModeEndProcedure", endGameWaitTime);

        // Stop the game; we have to keep the player running to maintain the displayed stats synchronized.
        GameController.timer.Stop();

        // WARNING : it means nothing for MP.
        // It means that the player on the local running machine made it before server said it.
        //
        // it will break the coop mode.
        // if GameModeCompletedBy(player) only accepts local player on local machine, we MUST change that line below.


        if(!localGMPlayer.hasCompletedGM)
        {
            LocalPlayerFailedGameMode();
        }
    }

    /// <summary>
    /// Game Mode ends.
    /// </summary>
    public virtual void GameModeEndProcedure()
    {
        // GameModeEnd already calls ComputeGeneralScores, so general scores are handled twice on
        // this path.
        GameModeEnd();
        ComputeGeneralScores();
        // The end display checks gameEnded, which GameModeEnd has just set; calling the display
        // directly before this point would log an error and show nothing.
        Invoke("GameModeEndDisplay", endScreenWaitTime);
    }

    /// <summary>
    /// Specified player has completed game mode.
    /// </summary>
    /// <param name='player'>
    /// FPlayer
    /// </param>
    public virtual void GameModeCompletedBy(FPlayer player)
    {
        // get player object
        FGameModePlayer tmpPl = GetGMPlayer(player);

        // if it has already completed the gamemode or already failed
        if(tmpPl.hasCompletedGM || tmpPl.hasFailedGM)
        {
            Debug.Log("Player  " + ((tmpPl.player)).name + " has already completed gamemode");
            return;
        }

        // I want them all on a completed-statelook
        tmpPl.hasCompletedGM = true;

        // Player raised to 100 000 because first is still at 10 000 until level completion
        tmpPl.actualLap = 10000 - tmpPl.rank;

        ComputeSuccessScores(player);
        // if player is local
        if(player.isLocal && !gmCompletedLock)
        {
            LocalPlayerCompletedGameMode();
        }

        int pCompleted = 0;
        //game mode ends are based on ENDTYPE
        switch(endType)
        {
        case FGameModeEndType.NPlayers:// n players are needed to end gamemode -var nPlayers
            if(!firstPlayerFinished && player.isAi==false)
            {
                firstPlayerFinished = true;
                firstPlayerFinishTime = Time.time;
                firstPlayerToFinish = player;
                // Once the first human finishes in an NPlayers match, the match is forced to end
                // 10 seconds later even if fewer than nPlayers have finished; GameModeCompleted
                // cancels this Invoke if the count is reached first.
                Invoke("GameModeCompletedWaitTimeExpired", 10.0f);
            }

            for(int i=0; i<players.Count; i++)
            {
                if(players[i].hasCompletedGM || players[i].hasFailedGM)
                {
                    pCompleted++;
                }
            }

            // Failed players count too, so nPlayers is reached by any mix of finishes and
            // failures.
            if(pCompleted >=nPlayers)
            {
                GameModeCompleted(player);
            }
            break;
        case FGameModeEndType.AllPlayers:// all players must complete the gamemode

            for(int i=0; i<players.Count; i++)
            {
                if(players[i].hasCompletedGM || players[i].hasFailedGM)
                {
                    pCompleted++;
                }
            }

            // The match ends once every tracked player has either completed or failed.
            if(pCompleted == players.Count)
            {
                GameModeCompleted(player);
            }

            break;
        case FGameModeEndType.FirstPlayer:// only first player needed to end the gamemode
            GameModeCompleted(player);
            break;
        case FGameModeEndType.LocalPlayer:// only localplayer needed to end the gamemode
            if(player.isLocal)
            {
                GameModeCompleted(player);
            }
            break;
        case FGameModeEndType.Other:// other specific endgamemode case - to be handled by child classes.
            break;
        default:
            break;
        }


        if(onPlayerCompletedGameMode != null)
        {
            onPlayerCompletedGameMode(tmpPl);
        }
    }

    /// <summary>
    /// Specified player has failed game.
    /// </summary>
    /// <param name='player'>
    /// Player.
    /// </param>
    public virtual void GameModeFailedBy(FPlayer player)
    {
        // get player object
        FGameModePlayer tmpPl = GetGMPlayer(player);

        // if it has already completed the gamemode or already failed
        if(tmpPl.hasFailedGM || tmpPl.hasCompletedGM)
        {
            Debug.Log("Player  " + ((tmpPl.player)).name + " has already completed gamemode");
            return;
        }

        // I want them all on a completed-statelook
        tmpPl.hasFailedGM = true;

        // Player raised to 100 000 because first is still at 10 000 until level completion
        tmpPl.actualLap = 10000 - tmpPl.rank;
        ComputeGeneralScoresForPlayer(player);

        // if player is local
        if(player.isLocal && !gmCompletedLock)
        {
            LocalPlayerFailedGameMode();
        }

        int pCompleted = 0;
        //game mode ends are based on ENDTYPE
        switch(endType)
        {
        case FGameModeEndType.NPlayers:// n players are needed to end gamemode -var nPlayers

            for(int i=0; i<players.Count; i++)
            {
                if(players[i].hasCompletedGM || players[i].hasFailedGM)
                {
                    pCompleted++;
                }
            }

            if(pCompleted >=nPlayers)
            {
                GameModeCompleted(player);
            }
            break;
        case FGameModeEndType.AllPlayers:// all players must complete the gamemode

            for(int i=0; i<players.Count; i++)
            {
                if(players[i].hasCompletedGM || players[i].hasFailedGM)
                {
                    pCompleted++;
                }
            }

            if(pCompleted == players.Count)
            {
                GameModeCompleted(player);
            }

            break;
        // In FirstPlayer mode a failure never ends the match; only a completion does.
        case FGameModeEndType.FirstPlayer:// only first player needed to end the gamemode
            break;
        case FGameModeEndType.LocalPlayer:// only localplayer needed to end the gamemode
            if(player.isLocal)
            {
                GameModeCompleted(player);
            }
            break;
        case FGameModeEndType.Other:// other specific endgamemode case - to be handled by child classes.
            break;
        default:
            break;
        }

        if(onPlayerCompletedGameMode != null)
        {
            onPlayerCompletedGameMode(tmpPl);
        }
    }

    /// <summary>
    /// Completition "timeout" case for N players require.
    /// </summary>
    public virtual void GameModeCompletedWaitTimeExpired()
    {
        // firstPlayerToFinish is set before this is scheduled, so it is never null when the Invoke
        // fires.
        GameModeCompleted(firstPlayerToFinish);
    }

    /// <summary>
    /// Specified team completes the GameMode
    /// </summary>
    public virtual void GameModeCompletedByTeam(int team)
    {
        // Team -1 is the default team, which holds no players to complete.
        if(team == -1)
        {
            Debug.LogError(this + " the 'null' team cannot complete anything!", gameObject);
            return;
        }

        List<FGameModePlayer> plrs = new List<FGameModePlayer>();
        FindAllPlayersInTeam(team, plrs);

        for(int i = 0; i < plrs.Count; i++)
        {
            GameModeCompletedBy(plrs[i].player);
        }
    }

    /// <summary>
    /// Specified team has failed the GameMode
    /// </summary>
    public virtual void GameModeFailedByTeam(int team)
    {
        if(team == -1)
        {
            Debug.LogError(this + " the 'null' team cannot complete anything!", gameObject);
            return;
        }

        List<FGameModePlayer> plrs = new List<FGameModePlayer>();
        FindAllPlayersInTeam(team, plrs);

        for(int i = 0; i < plrs.Count; i++)
        {
            GameModeFailedBy(plrs[i].player);
        }
    }

    /// <summary>
    /// The game mode end display, this handles the footer game controller
    /// </summary>
    public virtual void GameModeEndDisplay()
    {
        if(!gameEnded)
        {
            Debug.LogError("GameModeEndDisplay !gameEnded ERROR !!!! ");
            return;
        }

        if(succeeded)
        {
            if(gameEndScreenContentSuccess != null)
            {
                // Only the success screen can offer the next mission; the fail branch always
                // passes false.
                GameController.sceneGUIController.gameEndPanel.ShowEndScreen(allowNextMission, succeeded, gameEndScreenContentSuccess,
                        localGMPlayer.scores, name);
            }
            else
            {
                GameController.sceneGUIController.gameEndPanel.ShowEndScreen(allowNextMission, succeeded, localGMPlayer.scores, name);
            }
        }
        else
        {
            if(gameEndScreenContentFail != null)
            {
                GameController.sceneGUIController.gameEndPanel.ShowEndScreen(false, false, gameEndScreenContentFail,
                                                                             localGMPlayer.scores, name);
            }
            else
            {
                GameController.sceneGUIController.gameEndPanel.ShowEndScreen(false, false, localGMPlayer.scores, name);
            }
        }

        // should we use doors saved state or not?
        ProcessDoorsGameEnd();
    }

    /// <summary>
    /// Save door hints from this game mode
    /// </summary>
    public virtual void ProcessDoorsGameEnd()
    {
        // we have door settled for a specific Gamemode,
        if(succeeded && doorsToOpen != null && doorsToOpen.Count > 0)
        {
            // Save To
            GameController.doorController.SaveDoorUnlock(doorsToOpen);
        }
    }

    /// <summary>
    /// Handle the event of gamemode not completed.
    /// Wich means all team should fail the gamemode.
    /// </summary>
    public virtual void GameModeTimeExpired()
    {
        Debug.Log("FGameMode GameModeTimeExpired");
        //in this cas vehicles should be switch off, controller are switch off
        //needs to make end screen appear

        if(timeoutGameEnd)
        {
            for(int i=0; i<players.Count; i++)
            {
                PlayerFailedGameMode(players[i].player);
            }
        }
    }
    #endregion

    protected virtual void NetworkDisconnect(FNetStatus st)
    {
        // After a rematch request the disconnect is the expected step before retrying.
        if(networkRetrying)
        {
            OnRetry();
        }
    }

    /// <summary>
    /// Callback from retry button.
    /// </summary>
    public void Retry()
    {
        if(FNetwork.Running)
        {
            if(MainController.persistantGUI != null)
            {
                MainController.persistantGUI.HideLoadingScreen();
            }
            // After the match ends, a network retry asks for a rematch; during play the player
            // must accept a disconnect first.
            if(gameEnded)
            {
                NetworkRetry();
            }
            else
            {
                MainController.persistantGUI.ShowAcceptWindow(RetryDelegate, "Warning", "You are going to be disconnected from the match.");
            }
        }
        else
        {
            OnRetry();
        }
    }

    private void RetryDelegate(int choice)
    {
        // Choice 1 is the accept button; any other value leaves the match running.
        if(choice == 1)
        {
            FNetwork.Disconnect();
            OnRetry();
        }
    }

    private void OnNetworkRematch()
    {
        networkRetrying = true;
        ResetPlayers();
    }

    private void NetworkRetry()
    {
        if(FNetwork.Running)
        {
            FNetwork.Rematch();
        }
    }

    /// <summary>
    /// Gamemode is being retried.
    /// </summary>
    protected virtual void OnRetry()
    {
        if(gameModeMusic != null && gameModeMusic.musicController != null)
        {
            gameModeMusic.musicController.StopMusic();
        }

        ClearStuff();
        networkRetrying = false;

        Debug.Log("FGameMode Retry");

        // Both branches do the same: the scene start procedure runs again either way.
        if(retryRequiresReload)
        {
            MainController.persistantGUI.ShowLoadingScreen();
            GameController.sceneController.StartProcedure();
        }
        else
        {
            //reload asset/setup with the new player car/skin.
            MainController.persistantGUI.ShowLoadingScreen();
            GameController.sceneController.StartProcedure();
        }
    }

    public virtual void ClearStuff()
    {
        ResetPlayers();
    }

    /// <summary>
    /// Start procedure.
    /// </summary>
    public virtual void Reload()
    {
        Debug.Log(this + " Reloading!");
    }

    /// <summary>
    /// Player Reset handling, please call this before if you override
    /// </summary>
    /// <param name='pl'>
    /// Object Type
    /// </param>
    public virtual void PlayerReset(FPlayer pl)
    {
        if(pl.actualVehicle != null)
        {
            Debug.Log("FGameMode PlayerReset " + pl.PlayerName);
            // we apply 99999 because it may have different difficulty settings than local player
            pl.actualVehicle.ApplyDamage(new FDamage(99999), true);
        }
    }

    /// <summary>
    /// Specified player dead.
    /// </summary>
    /// <param name='pl'>
    /// FPlayer
    /// </param>
    public virtual void PlayerDead(FPlayer pl)
    {
        if(pl == null || (!pl.isLocal && localPlayerCentric))
        {
            return;
        }

        // stats for deaths
        if(pl.isLocal && FAccountsManager.sharedManager != null && FAccountsManager.sharedManager.CurrentAccount != null)
        {
            // Death count is only raised; the IfBigger rule keeps a smaller cloud value from
            // replacing it.
            FAccountsManager.sharedManager.CurrentAccount.SetStat("Dths", FAccountsManager.sharedManager.CurrentAccount.GetStat("Dths", 0L) + 1, LorsaVex.GameDatumMergeCondition.IfBigger, LorsaVex.GDBSetMode.Overwrite);
        }

        //remove player lifes.
        if(limitLifes)
        {
            pl.lifes--;

            // With 3 lifes, the fourth death takes lifes to -1 and fails the player instead of
            // respawning.
            if(pl.lifes < 0)
            {
                //FPlayer finished lifes -
                PlayerFinishedLifes(pl); //no reset
                return;
            }
        }

        StartCoroutine(PlayerDeadReset(pl));
    }

    /// <summary>
    /// Player with no more lifes - Player destroyed all cars available in this gamemode session
    /// Fail
    /// Remove from timer game
    /// Remove from game shutdown condition
    /// </summary>
    /// <param name='pl'>
    /// FPlayer
    /// </param>
    public virtual void PlayerFinishedLifes(FPlayer pl)
    {
        // fix for stucking in gamemode. The fail condition must be called
        PlayerFailedGameMode(pl);
        Debug.LogWarning("PlayerFinishedLifes   PLayer Dead !! " + pl.PlayerName);
    }

    /// <summary>
    /// Get GMPlayer for
    /// </summary>
    public virtual FGameModePlayer GetGMPlayer(FPlayer pl)
    {
        if(players != null)
            for(int i=0; i<players.Count; i++)
            {
                if(players[i] != null && players[i].player == pl)
                {
                    return players[i];
                }
            }
        return null;
    }

    /// <summary>
    /// Add a player to gamemode tracking (and setup future vehicle).
    /// </summary>
    public virtual void AddPlayer(FGameModePlayer pl)
    {
        // Adds only once, so repeated setup calls do not duplicate a player.
        if(!players.Contains(pl))
        {
            players.Add(pl);
        }
    }

    /// <summary>
    /// Add a player to gamemode tracking from an existing FPlayer object.
    /// </summary>
    public virtual void AddPlayer(FPlayer pl)
    {
        // Excluded players are never tracked, and an existing FPlayer is not wrapped twice.
        if(pl.excludeFromGMPlayers == false && GetGMPlayer(pl) == null)
        {
            FGameModePlayer tmpGmPl = new FGameModePlayer();
            tmpGmPl.player				= pl;
            tmpGmPl.vehicle				= pl.actualVehicle;
            players.Add(tmpGmPl);
        }
    }

    public virtual void RemovePlayer(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        if(tmpPl != null)
        {
            players.Remove(tmpPl);
        }
        // also remove the FPlayer from the team list he was assigned to
        if(playerTeams != null)
        {
            for(int i = 0; i < playerTeams.Length; i++)
            {
                if(playerTeams[i].players != null && playerTeams[i].players.Contains(pl))
                {
                    playerTeams[i].players.Remove(pl);
                }
            }
        }
    }

    public virtual void ResetPlayers()
    {
        if(players != null)
        {
            for(int i=0; i<players.Count; i++)
            {
                if(!players[i].player.isAi)
                {
                    // Human players abandon their vehicle; AI vehicles are destroyed, since AI
                    // players are rebuilt by setup.
                    players[i].player.AbandonVehicle(true);
                }
                else
                {
                    players[i].player.DestroyVehicle(false);
                }
                players[i].player.NetworkReady(false);
            }
        }
        // The list is replaced, not cleared, so any caller holding the old list keeps the old
        // entries.
        players = new List<FGameModePlayer>();
    }

    public virtual void SetupLocalPlayer()
    {
        Debug.Log("FGameMode SetupLocalPlayer");

        FGameModePlayer gmPl = new FGameModePlayer();
        gmPl.player = GameController.localPlayer;
        gmPl.vehicleRes = FGameData.actualVehicle;

        // setup defaults from GameMode prototype {s / v}
        gmPl.startPositionName = startPositionName;
        localGMPlayer			= gmPl;
        AddPlayer(gmPl);
    }

    protected virtual void SetupAIPlayers()
    {
    }

    public virtual void SpawnPlayers_Newtork()
    {
        finishedAssigningTeams = false;
        if(FNetwork.IsServer)
        {
            Debug.Log("FGameMode <b>Spawn Players Network</b>");
            if(players != null)
            {
                for(int i=0; i<players.Count; i++)
                {

                    AssignTeamToPlayer(players[i].player);
                }

                if(netView != null)
                {
                    if(!netView.RPC("FinishedAssigningTeams"))
                    {
                        if(FNetwork.CanSendData)
                        {
                            Debug.LogError("<b>CANNOT SEND IMPORTANT RPC!</b>");
                        }
                    }
                }

                // The server runs the handler itself as well as sending the RPC, so its own flag
                // is set even without network.
                FinishedAssigningTeams();
            }
        }
    }

    public virtual void SpawnPlayers()
    {
        Debug.Log("FGameMode <b>Spawn Players</b>");
        if(players != null)
        {
            for(int i=0; i<players.Count; i++)
            {
                AssignTeamToPlayer(players[i].player);
            }

            FinishedAssigningTeams();
        }

    }

    private void FinishedAssigningTeams()
    {
        Debug.Log("FGameMode: <b>FinishedAssigningTeams</b>");
        finishedAssigningTeams = true;
        // Each player is set up only after teams are known, so setup can use its team.
        for(int i = 0; i < players.Count; i++)
        {
            bool cf = false;
            if(allowColdFusionMode)
            {
                cf = MainController.coldFusionMode;
            }
            players[i].Setup(cf);
        }
    }

    public virtual void TogglePlayerVehicles(bool st)
    {
        if(players != null)
        {
            for(int i=0; i<players.Count; i++)
            {
                // Every vehicle is switched on with true; the st argument is not read here, so
                // passing false has no effect.
                players[i].ToggleVehicle(true);
            }
        }
    }


    /// <summary>
    /// Gets player which has the specified rank.
    /// </summary>
    /// <returns>
    /// The player at rank.
    /// </returns>
    /// <param name='rank'>
    /// Rank.
    /// </param>
    public FGameModePlayer GetPlayerAtRank(int rank)
    {
        if(players != null)
            for(int i=0; i<players.Count; i++)
            {
                if(players[i].rank == rank)
                {
                    return players[i];
                }
            }
        return null;
    }

    /// <summary>
    /// Reset a player on crash.
    /// </summary>
    public virtual IEnumerator PlayerDeadReset(FPlayer pl)
    {

        yield return StartCoroutine(FTools.FWaitForSeconds(playerDeadResetTime));
        SpawnPlayer( pl, true);
    }

    public virtual void SpawnPlayer(FPlayer pl, bool fromCrash = false)
    {
        FGameModePlayer gmPl = GetGMPlayer(pl);

        Debug.Log("FGameMode SpawnPlayer " + pl.PlayerName + " fromCrash " + fromCrash);

        if(pl != null && pl.isLocal && gmPl != null)
        {
            if(fromCrash == true)
            {
                // After a crash the recorded home is kept when recording is allowed; otherwise the
                // player returns to the start.
                gmPl.ResetVehicle((!allowVehicleHomeRecording));
            }
            else
            {
                gmPl.ResetVehicle(true);
            }

            gmPl.StartVehicle();

            GameController.OnLocalPlayerSpawned();

            // we have to update the difficulty because some FPlayer.cs, if used
            // as player prototypes have difficulty settings applied.
            // difficulty is based on MainController.actualDifficulty
            Invoke("UpdateDifficulty", 0.05f);
        }
    }
    public virtual void UpdateDifficulty()
    {
        MainController.OnDifficultyModeChange(MainController.actualDifficulty, true);
    }

    /// <summary>
    /// Apply the proper cold fusion settings from this gamemode settings - you should call this after loading your vehicle object
    /// </summary>
    public virtual void ApplyColdFusionMode(bool st)
    {
        // With cold fusion not allowed, the mode is forced off rather than left as it was.
        if(allowColdFusionMode == true)
        {
            SetColdFusionMode(st);
        }
        else
        {
            SetColdFusionMode(false);
        }
    }

    /// <summary>
    /// Protected usage, call ApplyColdFusionMode instead.
    /// </summary>
    /// <param name='st'>
    /// bool.
    /// </param>
    protected virtual void SetColdFusionMode(bool st)
    {
        if(localGMPlayer != null && localGMPlayer.vehicle != null)
        {
            localGMPlayer.coldFusionMode = st;
            localGMPlayer.vehicle.battery.coldFusion = st;
        }
    }

    /// <summary>
    /// Compute the General Scores for all the players.
    /// DEPRECATED
    /// </summary>
    public virtual void ComputeGeneralScores()
    {
        for(int i=0; i<players.Count; i++)
        {
            ComputeGeneralScoresForPlayer(players[i].player);
        }
    }

    public virtual void ComputeGeneralScoresForPlayer(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        if(tmpPl != null)
        {
            for(int j=0; j<tmpPl.scores.Count; j++)
            {
                if(pl.isLocal)
                {
                    // General scores skip entries marked for success only; those are sent by
                    // ComputeSuccessScores.
                    if(tmpPl.scores[j] != null && !tmpPl.scores[j].sendOnSuccessOnly)
                    {
                        tmpPl.scores[j].HandleScoreboard();
                    }
                }
            }
        }
    }

    public virtual void ComputeSuccessScores(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        if(tmpPl != null)
        {
            for(int j=0; j<tmpPl.scores.Count; j++)
            {
                if(pl.isLocal)
                {
                    if(tmpPl.scores[j] != null && tmpPl.scores[j].sendOnSuccessOnly)
                    {
                        tmpPl.scores[j].HandleScoreboard();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Reset the scores for all the players based on the FGameMode.scores template given.
    /// </summary>
    public void ResetScores()
    {
        for(int i=0; i<players.Count; i++)
        {
            players[i].scores = new List<FGameModeStat>();
            for(int j=0; j<scores.Length; j++)
            {
                // Each template score is added once by name, so duplicate names in the template
                // collapse to one entry.
                if(!players[i].ScoreExists(scores[j].name))
                {
                    players[i].scores.Add(new FGameModeStat(scores[j]));
                }
            }
        }
    }

    /// <summary>
    /// Adds a score for the specified player.
    /// </summary>
    /// <param name='pl'>
    /// FPlayer
    /// </param>
    /// <param name='id'>
    /// Score name
    /// </param>
    /// <param name='value'>
    /// Score Value
    /// </param>
    /// <param name='mask'>
    /// Score Mask
    /// </param>
    /// <param name='tp'>
    /// Score Data Type
    /// </param>
    public void AddScore(FPlayer pl, string id, float value, int mask, FGameModeScoreType tp = FGameModeScoreType.SimpleInt)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        AddScore(tmpPl, id, value, mask, tp);
    }

    /// <summary>
    /// Safely adds a score only if the passed game mode player is valid.
    /// </summary>
    /// <param name='tmpPl'>
    /// FGameModePlayer
    /// </param>
    /// <param name='id'>
    /// Score name
    /// </param>
    /// <param name='value'>
    /// Score Value
    /// </param>
    /// <param name='mask'>
    /// Score Mask
    /// </param>
    /// <param name='tp'>
    /// Score Data Type
    /// </param>
    public void AddScore(FGameModePlayer tmpPl, string id, float value, int mask, FGameModeScoreType tp = FGameModeScoreType.SimpleInt)
    {
        // if the player exists
        if(tmpPl != null && tmpPl.player.isNetworkLocal)
        {
            // Set score remotely
            GMRemoteAddScore(tmpPl.player.id, id, value, mask, tp);
            // locally, obviously
            tmpPl.AddScore(id, value, mask, tp);
        }
    }

    /// <summary>
    /// Sends an rpc message to all the clients to make the corresponding instance of GMPlayer add a score with the given name/value/mask/type.
    /// </summary>
    /// <param name='plid'>
    /// FPlayer ID on server
    /// </param>
    /// <param name='nm'>
    /// Score Name
    /// </param>
    /// <param name='vl'>
    /// Score Value
    /// </param>
    /// <param name='mask'>
    /// Score Mask
    /// </param>
    /// <param name='tp'>
    /// Score tp.
    /// </param>
    protected void GMRemoteAddScore(int plid, string nm, float vl, int mask = 0, FGameModeScoreType tp = FGameModeScoreType.SimpleInt)
    {
        // send message through network - only if we are in a multiplayer game.
        if(netView != null)
        {
            netView.RPC("GMRemoteAddScoreRPC", plid, nm, vl, mask, (int)tp);
        }
    }

    /// <summary>
    /// Receiver for score messages - this only executes on clients!
    /// </summary>
    /// <param name='rpc'>
    /// RPC message -
    /// Param 0: (int) FPlayer ID in player manager
    /// Param 1: (string) Score name
    /// Param 2: (float) Score Value
    /// Param 3: (int) Score Mask
    /// Param 4: (int) Score Type
    /// </param>
    private void GMRemoteAddScoreRPC(FNetRPC rpc)
    {
        int plid = -1;
        // A message without a readable player id is dropped.
        if(!rpc.GetArg<int>(0, ref plid))
        {
            return;
        }

        string nm = rpc.GetArg<string>(1);

        float vl = 0.0f;
        int mask = 0;
        int tp = 0;
        FGameModeScoreType type = FGameModeScoreType.SimpleInt;
        // All three arguments must read; otherwise the score is not applied at all.
        if(rpc.GetArg<float>(2, ref vl) && rpc.GetArg<int>(3, ref mask) && rpc.GetArg<int>(4, ref tp))
        {
            type = (FGameModeScoreType)tp;

            if(nm != null)
            {
                FGameModePlayer gmp = GetGMPlayer(GameController.PlayerById(plid));
                if(gmp != null)
                {
                    gmp.AddScore(nm, vl, mask, type);
                }
            }
        }
    }

    /// <summary>
    /// Sets a score for the specified player.
    /// </summary>
    /// <param name='pl'>
    /// FPlayer
    /// </param>
    /// <param name='id'>
    /// Score name
    /// </param>
    /// <param name='value'>
    /// Score value
    /// </param>
    public void SetScore(FPlayer pl, string id, float value)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        SetScore(tmpPl, id, value);
    }

    /// <summary>
    /// Safely sets a score from a GameModePLayer object
    /// </summary>
    /// <param name='tmpPl'>
    /// FGameModePlayer
    /// </param>
    /// <param name='id'>
    /// Score name
    /// </param>
    /// <param name='value'>
    /// Score value
    /// </param>
    public void SetScore(FGameModePlayer tmpPl, string id, float value)
    {
        // Only the machine that owns the player changes its score and tells the others, so each
        // score has one writer.
        if(tmpPl != null && tmpPl.player.isNetworkLocal)
        {
            GMRemoteSetScore(tmpPl.player.id, id, value);
            tmpPl.SetScore(id, value);
        }
    }

    protected void GMRemoteSetScore(int plId, string nm, float val)
    {
        // send message through network
        if(netView != null)
        {
            netView.RPC("GMRemoteSetScoreRPC", plId, nm, val);
        }
    }

    private void GMRemoteSetScoreRPC(FNetRPC rpc)
    {
        // if we can't parse the player id, give up, wrong message
        int plId = -1;

        if(!rpc.GetArg<int>(0, ref plId))
        {
            return;
        }

        string nm = rpc.GetArg<string>(1);

        float val = 0.0f;

        if(rpc.GetArg<float>(2, ref val) && nm != null)
        {
            FGameModePlayer gmp = GetGMPlayer(GameController.PlayerById(plId));

            if(gmp != null)
            {
                gmp.SetScore(nm, val);
            }
        }
    }

    /// <summary>
    /// Safely adds a score to the passed game mode player's score object.
    /// </summary>
    /// <param name='tmpPl'>
    /// FGameModePlayer
    /// </param>
    /// <param name='id'>
    /// Score name
    /// </param>
    /// <param name='sc'>
    /// Value added to score
    /// </param>
    public void AddToScore(FGameModePlayer tmpPl, string id, float sc)
    {
        if (tmpPl != null && tmpPl.player.isNetworkLocal)
        {
            tmpPl.AddToScore(id, sc);
            // The total is sent rather than the increment, so a receiver ends with the same value
            // even if it missed earlier adds.
            GMRemoteSetScore(tmpPl.player.id, id, tmpPl.GetScore(id).value);
        }
    }

    /// <summary>
          /// Raises the GM player score set event.
          /// </summary>
          /// <param name='gmPl'>
          /// Gm p.
          /// </param>
          /// <param name='scoreName'>
          /// Score name.
          /// </param>
          /// <param name='scoreValue'>
          /// Score value.
          /// </param>
    public virtual void OnGMPlayerScoreSet(FGameModePlayer gmPl, string scoreName, float scoreValue)
    {
    }


    #region TEAM SETUP

    /// <summary>
    /// Sets up team data for easy access in code.
    /// </summary>
    public virtual void SetupTeams()
    {
        FTeamInfo team = null;

        // A team's index in the array is its id, which GetTeam and team lookups rely on.
        for(int i = 0; i < playerTeams.Length; i++)
        {
            team = playerTeams[i];
            if(team != null)
            {
                team.GameModeSetup(i, this);
            }
        }
    }

    /// <summary>
    /// Finds the team associated to a team.
    /// </summary>
    /// <returns>
    /// The team with the corresponding id.
    /// </returns>
    public FTeamInfo GetTeam(int teamId)
    {
        // -1 will return the default team
        if(teamId == -1)
        {
            return defaultTeam;
        }
        else
        {
            // validate that the team exists
            if(teamId < 0 || teamId >= playerTeams.Length)
            {
                Debug.LogError(string.Format("Team Index: {0} is out of range!", teamId), this);
                return defaultTeam;
            }

            FTeamInfo team = playerTeams[teamId];

            // null check
            if(team == null)
            {
                team = defaultTeam;
            }

            return team;
        }
    }

    /// <summary>
    /// Finds the team associated to a team.
    /// </summary>
    /// <returns>
    /// The team with the corresponding id.
    /// </returns>
    public FTeamInfo GetTeam(string teamIdentifier)
    {
        // an empty identifier will return the default team
        if(string.IsNullOrEmpty(teamIdentifier))
        {
            return defaultTeam;
        }
        else
        {

            // find it!
            FTeamInfo team = null;
            for(int i = 0; i < playerTeams.Length; i++)
            {
                team = playerTeams[i];
                if(team != null && teamIdentifier.Equals(team.identifier))
                {
                    return playerTeams[i];
                }
            }
        }

        // An unknown identifier also yields the default team.
        return defaultTeam;
    }

    /// <summary>
    /// Finds all players in a specifc team.
    /// </summary>
    public void FindAllPlayersInTeam(int teamId, List<FGameModePlayer> playerList)
    {
        // can't find players for the default team
        if(teamId == -1)
        {
            // Team -1 is the default team, whose players are not gathered here.
            return;
        }

        for(int i = 0; i < players.Count; i++)
        {
            if(players[i] != null && players[i].player != null && players[i].player.teamId == teamId)
            {
                playerList.Add(players[i]);
            }
        }
    }

    /// <summary>
    /// Finds all players not in a specific team
    /// </summary>
    public void FindAllPlayersNotInTeam(int teamId, List<FGameModePlayer> playerList)
    {
        for(int i = 0; i < players.Count; i++)
        {
            if(players[i] != null && players[i].player != null && players[i].player.teamId != teamId)
            {
                playerList.Add(players[i]);
            }
        }
    }


    /// <summary>
    /// Assigns the team to a player.
    /// </summary>
    /// <param name='player'>
    /// Player.
    /// </param>
    protected virtual void AssignTeamToPlayer(FPlayer player)
    {
        if(player != null)
        {
            // The team choice comes from the player's wanted identifier; only the server passes
            // true.
            player.SetTeam(GetTeam(player.wantedTeamIdentifier), FNetwork.IsServer);
        }
    }
    #endregion

    /// <summary>
    /// Validates the hit on victim.
    /// Used to determine if some actor cant tell the vehicle to ApplyDamage.
    /// </summary>
    public virtual bool ValidatesHit(FDamage aDamage, FPlayer victim)
    {
        // Hits only count between the start and the end of play.
        return gameStarted && !gameEnded;
    }

    public virtual void VehicleDestroyed(VehicleController victim, FDamage aDamage)
    {
    }

    /// <summary>
    /// Gathers the coins, and associated them to scores.
    /// </summary>
    public void GatherCoins()
    {
        coins				= new List<FCoin>();
        FCoin[] tmpCoins			= gameObject.GetComponentsInChildren<FCoin>();
        for(int i=0; i<tmpCoins.Length; i++)
        {
            tmpCoins[i].GameModeSetup(this);
            coins.Add(tmpCoins[i]);
        }
        // Total comes from children found at this moment; coins added later are not counted.
        totalCoins = tmpCoins.Length;
    }

    /// <summary>
    /// Add a coin to collection and updates GUI.
    /// The coin should send the score to add, not this.
    /// </summary>
    public void CoinCollected(float scoreToAdd)
    {
        collectedCoins++;
        GameController.sceneGUIController.coinDisplay.UpdateValues(collectedCoins, totalCoins);
        if(onCoinCollected != null)
        {
            onCoinCollected();
        }
    }

    /// <summary>
    /// Makes the gathered coins collectable again and restarts their count (a race with
    /// resetCoinsOnLap, at each new lap).
    /// </summary>
    public void ResetCoins()
    {
        for(int i=0; i<coins.Count; i++)
        {
            coins[i].ResetTrigger();
        }
        collectedCoins = 0;
        if(totalCoins > 0)
        {
            GameController.sceneGUIController.coinDisplay.ResetVal(totalCoins);
        }
    }


    #region CHECKPOINTS

    public virtual void CheckpointSetup()
    {
        if(checkpoints == null || checkpoints.Count == 0)
        {
            return;
        }

        nextCheckId = 0;
        actualCheckId = 0;

        for(int i=0; i<checkpoints.Count; i++)
        {
            if(checkpoints[i] != null)
            {
                checkpoints[i].Setup(this, i);
            }
        }
    }

    /// <summary>
    /// Enables the crucial function of a checkpoint, which is making it trigger's animation and visibility
    /// </summary>
    /// <param name='id'>
    /// Checkpoint index
    /// </param>
    public virtual void SetActualCheckpoint(int id, FGameModePlayer pl = null)
    {
        // An index at or beyond the list is ignored, so reaching the last checkpoint activates
        // nothing more.
        if(checkpoints == null || checkpoints.Count <= id)
        {
            return;
        }

        checkpoints[id].GameActivate();

        //camera target
        if(pl != null)
            if(pl.player != null)
                if(pl.player.isLocal)
                {
                    GameController.SetTarget(checkpoints[id].gameObject);
                }
    }

    /// <summary>
    /// Callback for checkpoints
    /// </summary>
    public virtual void CheckpointReached(FGameModeCheckpoint ck, FPlayer player, int id)
    {
        // Service bots pass through checkpoints without affecting progress or callbacks.
        if(player.isServiceBot)
        {
            return;
        }

        // its a chormp reached callback
        if(onCheckpointReached != null)
        {
            onCheckpointReached(player, id);
        }

        // i's a gmPlayer CheckPoint completed event
        FGameModePlayer tmpGmPl = GetGMPlayer(player);

        if(tmpGmPl != null)
        {
            // if the player went thriugh the next CK
            if(id == tmpGmPl.nextCheckpointId)
            {

                tmpGmPl.actualCheckpointId = id;
                tmpGmPl.nextCheckpointId = tmpGmPl.actualCheckpointId+1;

                // A checkpoint's respawn home replaces the start only when last checkpoint spawn
                // is allowed.
                if(allowLastCheckpointSpawn == true && ck.respanwVehicleHome != null)
                {
                    tmpGmPl.startPosition = ck.respanwVehicleHome;
                }

                // if all the CKP are validated
                if(tmpGmPl.nextCheckpointId >= checkpoints.Count)
                {
                    // we are at goal
                    tmpGmPl.nextCheckpointId = 0;
                    FinalCheckpointReached(player);
                }
                else
                {
                    //else activate the next CKP / only for Local Player
                    if(player.isLocal)
                    {
                        SetActualCheckpoint(tmpGmPl.nextCheckpointId, tmpGmPl);
                    }
                }
            }

            // add a checkpoint info for the current Lap
            // in the FGameMode
            tmpGmPl.checkpointInfos.Add(new FGameModePlayerCheckpointInfo(GameController.timer.elapsedTime, tmpGmPl.actualLap, id));
        }
        else
        {
            Debug.LogError("Checkpoint reached by FPlayer: " + player.PlayerName + " but no GMPLayer was found!");
        }
    }

    /// <summary>
    /// Triggered after the FGMCheckpoint.onLastCheckpointColl
    /// </summary>
    public virtual void FinalCheckpointReached(FPlayer player)
    {
        // In local-centric modes other players' finishes are ignored.
        if(!player.isLocal && localPlayerCentric)
        {
            return;
        }


        checkpointsCompleted = true;


        // if we end nputype or 1stplayer type we end immediatly
        if(endAtFinalCheckpoint)
        {
            // if we want to end as soon as wengage against the final one
            GameModeCompletedBy(player);
        }
        else if(requiresLandingForCompletition && player.isLocal)
        {
            // else we guide, so we can maybe give a badge stat (incomplete)
            GameObject lndBase = GameController.vehicleHomesController.GetVehicleHome(landingBase).gameObject;

            if(lndBase != null)
            {
                GameController.SetTarget(lndBase);
            }
        }
    }
    #endregion


    #region GAMEMODE EVENTS

    /// <summary>
    /// Sets up the game mode events.
    /// </summary>
    public void SetupGameModeEvents()
    {
        if(gameModeEvents == null || gameModeEvents.Length == 0)
        {
            return;
        }

        for(int i = 0; i < gameModeEvents.Length; i++)
        {
            if(gameModeEvents[i] != null)
            {
                gameModeEvents[i].Setup(this);
            }
        }
    }


    /// <summary>
    /// Triggers the GMEvent with matching event name
    /// </summary>
    public void TriggerGMEvent(float id)
    {
        // The float is rounded, so 1.5 triggers event 2.
        Debug.Log("TriggerGMEvent FLOAT id = " + id);
        TriggerGMEvent(Mathf.RoundToInt(id));
    }

    /// <summary>
    /// Triggers the GMEvent with matching event name
    /// </summary>
    public void TriggerGMEvent(string id)
    {
        Debug.Log("TriggerGMEvent  STRING EDITION id = " + id);

        if(gameModeEvents == null || gameModeEvents.Length == 0)
        {
            return;
        }

        // check all events for match
        for(int i = 0; i < gameModeEvents.Length; i++)
        {
            if(gameModeEvents[i] != null && gameModeEvents[i].name == id)
            {
                // Every event with a matching name is triggered, not only the first.
                TriggerGMEvent(i);
            }
        }
    }

    /// <summary>
    /// Attempts to trigger a GameMode Event in the current GameMode.
    /// </summary>
    public void TriggerGMEvent(int id)
    {
        Debug.Log("TriggerGMEvent  INT EDITION id = " + id);
        // Negative ids pass this check and would index out of range.
        if(gameModeEvents == null || gameModeEvents.Length <= id)
        {
            return;
        }

        // An event that requires another is blocked until that other has triggered.
        if(gameModeEvents[id].requiresEventId >= 0)
        {
            if(!gameModeEvents[gameModeEvents[id].requiresEventId].triggered)
            {
                Debug.Log("FGameMode  gameModeEvent " + id + " requires " + gameModeEvents[id].requiresEventId + " GME to be triggered");
                return;
            }
        }

        if(actualGMEvent != null)
        {
            // Only one event is active at a time; the old one is cleared first.
            actualGMEvent.DeTrigger();
        }

        Debug.Log("FGameMode NOW TRIGGERING " + gameModeEvents[id].name);
        actualGMEvent					= gameModeEvents[id];
        actualGMEvent.Trigger();
        CheckGMEvents();
    }

    /// <summary>
    /// Checks the GM events triggering in the actual GameMode
    /// </summary>
    public void CheckGMEvents()
    {
        if(gameModeEvents != null)
        {
            for(int i = 0; i < gameModeEvents.Length; i++)
            {
                if(gameModeEvents[i] != null && !gameModeEvents[i].triggered)
                {
                    // Any untriggered event keeps completion false; a null or empty list counts as
                    // complete.
                    return;
                }
            }
        }

        gmEventsCompleted = true;
    }
    #endregion

    public virtual void VehicleAtBase(FVehicleHome bs, VehicleController vehicle)
    {
        // Landing before all checkpoints when they are required, or after the end, does nothing.
        if((requiresAllCheckpoints && !checkpointsCompleted) || gameEnded)
        {
            return;
        }

        if(requiresAllGMEvents && !gmEventsCompleted)
        {
            return;
        }

        // Completion by landing needs the named base and completed checkpoints.
        if(requiresLandingForCompletition && checkpointsCompleted && bs != null && bs.name == landingBase)
        {
            if(vehicle != null)
            {
                GameModeCompletedBy(vehicle.player);
            }
            else
            {
                Debug.LogError("FGameMode VehicleAtBase VEhicle is null ERROR");
            }
        }
    }

    // Auto Login + Real Time Role Evaluation
    public virtual void PlayerLoggedIn()
    {
        UpdateLocalPlayerScore();
        // A login restarts the match so it runs with the new account's data.
        Retry();
    }

    /// <summary>
    /// FGameMode serialization.
    /// </summary>
    [Serializable]
    [XmlRoot("FGameModeSerializedState")]
    public class FGameModeSerializedState
    {
        #region state
        /// <summary>
        /// 	The position.
        /// 	Serialization of the position
        /// </summary>
        public Vector3		position;

        /// <summary>
        /// 	The rotation.
        /// 	Serialization of the rotation
        /// </summary>
        public Quaternion		rotation;

        #region GameMode state

        /// <summary>
        /// 	The name.
        /// </summary>
        public string		name;

        /// <summary>
        /// 	The description.
        /// </summary>
        public string		description;

        /// <summary>
        /// 	The scores.
        /// </summary>
        public FGameModeStat[]	scores;

        /// <summary>
        /// 	The save name.
        /// </summary>
        public string		saveName;

        /// <summary>
        /// 	The complete save ID.
        /// </summary>
        public int			completeSaveId;

        /// <summary>
        /// 	The retry requires reload.
        /// </summary>
        public bool		retryRequiresReload;

        /// <summary>
        /// 	Name of the start position.
        /// </summary>
        public string		startPositionName;

        /// <summary>
        /// 	The vehicle addone mode.
        /// </summary>
        public FVehicleAddonMode	addonHandling;

        /// <summary>
        /// 	The addon resources name.
        /// </summary>
        public string[]		addonResourcesName;

        /// <summary>
        /// 	Timer before start.
        /// 	The time (countdown) to wait in some gamemodes at the start, before start.
        /// </summary>
        public float		startCountdownTimer;

        /// <summary>
        /// 	The time out behaviour.
        /// 	Set the timeout behaviour (true for timeout end the gamemode)
        /// </summary>
        public bool		timeoutBehaviour;

        /// <summary>
        /// 	Should load saved door status?
        /// </summary>
        public bool loadDoorsStatus;

        /// <summary>
        /// 	Use only gameMode setted door info.
        /// </summary>
        public bool		gameModeDoorsOnly;

        /// <summary>
        /// 	Open all doors.
        /// </summary>
        public bool			openAllDoors;

        /// <summary>
        /// 	The doors to open.
        /// </summary>
        public string[]		doorsToOpen;

        /// <summary>
        /// 	The doors name to save on Game Complete.
        /// </summary>
        public string[]		doorsToSaveOnComplete;

        /// <summary>
        /// 	On Game Completition, does the vehicle must return to landing?
        /// </summary>
        public bool		requiresLandingForCompletition;

        /// <summary>
        /// 	The requires all checkpoints.
        /// </summary>
        public bool		requiresAllCheckpoints;

        /// <summary>
        /// 	The landing base.
        /// </summary>
        public string		landingBase;

        /// <summary>
        /// 	The end at final checkpoint.
        /// </summary>
        public bool		endAtFinalCheckpoint;

        /// <summary>
        /// 	The timeout game end.
        /// </summary>
        public bool		timeoutGameEnd;

        /// <summary>
        /// 	The limit lifes.
        /// </summary>
        public bool		limitLifes;

        /// <summary>
        /// 	The player lifes.
        /// </summary>
        public int			playerLifes;

        /// <summary>
        /// 	The start timeout time.
        /// </summary>
        public float		startTimeoutTime;

        /// <summary>
        /// 	The start with mission infos.
        /// </summary>
        public bool		startWithMissionInfos;

        /// <summary>
        /// 	if the start is handled after the end of a mission info
        /// </summary>
        public bool		startAfterMissionInfos;

        /// <summary>
        /// 	The allow next mission.
        /// </summary>
        public bool		allowNextMission;

        /// <summary>
        /// 	The start log message.
        /// </summary>
        public string		startConsoleMessage;

        /// <summary>
        /// 	The time left score per sec.
        /// </summary>
        public float		timeLeftScorePerSec;

        /// <summary>
        /// 	Serialization of the checkpoints completed flag
        /// </summary>
        public bool		checkpointsCompleted;

        /// <summary>
        /// 	Serialization of the debug start flag
        /// </summary>
        public bool		debugStart;

        /// <summary>
        /// 	Did all checkpoint became visible? (if all checkpoints are visible, we don't need to restore a single checkpoint)
        /// </summary>
        public bool		allCheckpointsVisible;

        /// <summary>
        /// 	The actual check id.
        /// </summary>
        public int		actualCheckId;

        /// <summary>
        /// 	The next check id.
        /// </summary>
        public int		nextCheckId;

        /// <summary>
        /// 	Serialization of a gather coins on awake flag
        /// </summary>
        public bool		gatherCoinsOnAwake;

        /// <summary>
        /// 	Serialization of total coins int
        /// </summary>
        public int		totalCoins;

        /// <summary>
        /// 	Serialization of collected coins int
        /// </summary>
        public int		collectedCoins;

        /// <summary>
        /// 	The checkpoints.
        /// </summary>
        [XmlArray("l_ckp"), XmlArrayItem("e_ckp")]
        public List<FGameModeCheckpoint.FGameModeCheckpointSerializedState> checkpoints;

        /// <summary>
        /// 	The coins.
        /// </summary>
        [XmlArray("l_coin"), XmlArrayItem("e_coin")]
        public List<FCoin.FCoinSerializedState>			coins;

        /// <summary>
        /// 	The generic objects.
        /// </summary>
        [XmlArray("l_gen"), XmlArrayItem("e_gen")]
        public List<FGameModeGenericObject.FGameModeGenericObjectSerializedState>	genericObjects;

        #endregion
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="FGameModeSerializedState"/> class
        /// </summary>
        public FGameModeSerializedState() {}

        /// <summary>
        /// Initializes a new instance of the <see cref="FGameModeSerializedState"/> class
        /// </summary>
        /// <param name='c'>
        /// a FGameMode component
        /// </param>
        public FGameModeSerializedState(FGameMode c)
        {
            name			= c.name;
            description		= c.description;
            position		= c.transform.position;
            rotation		= c.transform.rotation;
            // The scores array is referenced, not copied, so later changes to the game mode's
            // scores show here.
            scores			= c.scores;
            saveName		= c.saveName;
            completeSaveId		= c.completeSaveId;
            retryRequiresReload	= c.retryRequiresReload;
            startPositionName	= c.startPositionName;
            addonHandling		= c.addonHandling;
            addonResourcesName	= c.addonResourcesName;
            startCountdownTimer	= c.startCountdownTimer;
            timeoutBehaviour	= c.timeoutBehaviour;
            loadDoorsStatus		= c.loadDoorsStatus;
            gameModeDoorsOnly	= c.gameModeDoorsOnly;
            openAllDoors		= c.openAllDoors;
            requiresLandingForCompletition	= c.requiresLandingForCompletition;
            requiresAllCheckpoints	= c.requiresAllCheckpoints;
            landingBase		= c.landingBase;
            endAtFinalCheckpoint	= c.endAtFinalCheckpoint;
            timeoutGameEnd		= c.timeoutGameEnd;
            limitLifes		= c.limitLifes;
            playerLifes		= c.playerLifes;
            startTimeoutTime	= c.startTimeoutTime;
            startWithMissionInfos	= c.startWithMissionInfos;
            startAfterMissionInfos	= c.startAfterMissionInfos;
            allowNextMission	= c.allowNextMission;
            startConsoleMessage	= c.startConsoleMessage;
            timeLeftScorePerSec	= c.timeLeftScorePerSec;
            checkpointsCompleted	= c.checkpointsCompleted;
            debugStart		= c.debugStart;
            allCheckpointsVisible	= c.allCheckpointsVisible;
            actualCheckId		= c.actualCheckId;
            nextCheckId		= c.nextCheckId;
            gatherCoinsOnAwake	= c.gatherCoinsOnAwake;
            totalCoins		= c.totalCoins;
            collectedCoins		= c.collectedCoins;

            // Checkpoints are always an empty list when there are none, while coins and generic
            // objects stay null.
            checkpoints		= new List<FGameModeCheckpoint.FGameModeCheckpointSerializedState>();
            if (c.checkpoints != null)
            {
                for (int i=0; i<c.checkpoints.Count; i++)
                {
                    checkpoints.Add(c.checkpoints[i].ToSerializedState());
                }
            }

            if (c.coins != null)
            {
                coins	= new List<FCoin.FCoinSerializedState>();
                for (int i=0; i<c.coins.Count; i++)
                {
                    coins.Add(c.coins[i].ToSerializedState()); 
                }
            }

            if (c.genericObjects != null)
            {
                genericObjects	= new List<FGameModeGenericObject.FGameModeGenericObjectSerializedState>();
                for (int i=0; i<c.genericObjects.Count; i++)
                {
                    genericObjects.Add(c.genericObjects[i].ToSerializedState());
                }
            }
        }
    }
}
