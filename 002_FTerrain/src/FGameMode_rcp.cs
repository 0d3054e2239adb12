/*
 * Extends the game mode with terrain-streaming scenario loading. LoadScenarioAtPosition moves the
 * streamers to a point, locks player input, shows a loading screen and sets scenarioLoading.
 * Update then polls IsScenarioLoading and, once the streamers are idle and at least one second has
 * passed, resumes the timer, unlocks input and restores the GUI. SpawnPlayer pauses the timer
 * before loading around the vehicle and hands streaming back to the camera 1.5 s later. The class
 * also applies arcade scaling, stores the last vehicle home in player prefs, locks carrier spawns
 * on the catapult and completes achievements.
 */
using UnityEngine;

public class FGameMode_rcp : FGameMode
{
    #region CONSTRUCTOR
    #endregion

    #region PUBLIC MEMBERS
    /// <summary>
    /// The streamer name looked up lazily by LoadScenarioAtPosition and IsScenarioLoading.
    /// </summary>
    public string mainStreamerName = "GridStreamer_0";

    /// <summary>
    /// In arcade physics, checkpoint bonus times and the start timeout are doubled, and checkpoint
    /// scale is multiplied by the factor. For example, a scale of 10 becomes 7.
    /// </summary>
    public bool doubleTimesInArcadeMode = true;
    public float arcadeModeCheckpointScaleMultiplier = 0.7f;

    public bool hasAchievement;
    public FAchievementBase achievement;

    /// <summary>
    /// True from LoadScenarioAtPosition until Update sees the streamers idle after loadCheckTime.
    /// </summary>
    public bool          scenarioLoading;
    #endregion

    #region REFERENCES
    protected FUnityTerrainGridStreamer terrainStreamer;
    protected FGridStreamer mainStreamer;
    /// <summary>
    /// The realtime before which loading cannot be declared finished.
    /// </summary>
    protected float loadCheckTime;

    /// <summary>
    /// When set, the last home reached is written to and read from the prefs key built from
    /// sceneSaveSuffix, saveName and "_sp".
    /// </summary>
    public bool recordLastVehicleHome;
    public string lastAirstripName;

    public int spawnPosition_id;

    public FPlatformDependant_StreamingScenarioSettings customScenarioSettings;

    /// <summary>
    /// When true, SetupArcadeMode changes nothing.
    /// </summary>
    public bool ingnoreArcadeSetup;

    /// <summary>
    /// Cleared by PreGameModeStart and set by PublicStart when terrain is still loading at start.
    /// </summary>
    protected bool hasToStart;

    private int currentSpawnPosition;
    #endregion

    #region METHODS

    public override void SetStartPosition()
    {
        base.SetStartPosition();
        // Zero keeps the team id chosen by the base. Any other value overrides it.
        if (spawnPosition_id != 0)
            GameController.localPlayer.inTeam_id = spawnPosition_id;
    }

    /// <summary>
    /// Captured in Awake so arcade doubling always starts from the configured value. For example,
    /// 60 gives 120 however often the doubling runs.
    /// </summary>
    private float originalStartTimeoutTime;

    public override void Awake()
    {
        base.Awake();
        originalStartTimeoutTime = startTimeoutTime;
    }

    public override void PrepareDestroy()
    {
        base.PrepareDestroy();
        // Forwards PrepareDestroy to each checkpoint, skipping null entries.
        if (checkpoints != null)
        {
            for (int a = 0; a < checkpoints.Count; a++)
            {
                if (checkpoints[a] != null)
                    checkpoints[a].PrepareDestroy();
            }
        }
    }

    /// <summary>
    /// If startPositionName names an existing home, terrain loads around its spawn point facing its
    /// forward axis. Custom settings are processed afterwards.
    /// </summary>
    public override void ApplyScenarioSettings()
    {
        base.ApplyScenarioSettings();
        if (!string.IsNullOrEmpty(startPositionName))
        {
            FVehicleHome vh = GameController.vehicleHomesController.GetVehicleHome(startPositionName);
            if (vh != null)
                LoadScenarioAtPosition(vh.spawnPosition.position, vh.spawnPosition.forward);
        }

        if(customScenarioSettings != null)
        {
            customScenarioSettings.ProcessInfo();
        }
    }

    protected virtual void SetupArcadeMode()
    {
        if (!ingnoreArcadeSetup)
        {
            if (checkpoints != null)
            {
                for (int a = 0; a < checkpoints.Count; a++)
                {
                    // timeToAdd is rebuilt from originalTimeToAdd, so the result is always twice
                    // the original.
                    if (doubleTimesInArcadeMode)
                        checkpoints[a].timeToAdd = checkpoints[a].originalTimeToAdd * 2;

                    checkpoints[a].transform.localScale = checkpoints[a].transform.localScale * arcadeModeCheckpointScaleMultiplier;

                }
            }

            if (doubleTimesInArcadeMode)
                startTimeoutTime = originalStartTimeoutTime * 2;
        }
    }

    /// <summary>
    /// Arcade changes are applied only under arcade physics and before the base scores setup runs.
    /// </summary>
    protected override void ScoresSetup()
    {
        if (MainController.arcadePhysics)
            SetupArcadeMode();

        base.ScoresSetup();
    }

    /// <summary>
    /// Yields one frame at a time while either streamer runs its LOD process. The base coroutine is
    /// then started separately, so this coroutine ends without waiting for it.
    /// </summary>
    public override System.Collections.IEnumerator PreGameModeStart()
    {
        hasToStart = false;

        if (hasAchievement)
            achievement.Setup();



        while (IsScenarioLoading())
            yield return null;

        StartCoroutine(base.PreGameModeStart());
        
    }

    public override void PublicStart()
    {
        base.PublicStart();

        FGridStreamer.updateType = FGridStreamer.UpdateType.Camera;

        // When loading is still running, the GUI is not shown here. It returns when Update
        // finishes loading through ToggleScenarioLoadingGUI(false).
        if (!IsScenarioLoading())
            GameController.sceneGUIController.ToggleGameGUI(true);
        else
            hasToStart = true;


        // Only logs the mode. Beginner logs nothing, Medium logs "Beginner" and Advanced logs
        // "Normal".
        switch(MainController.actualDifficulty)
        {
            case FDifficultyMode.Beginner:
                break;
            case FDifficultyMode.Medium:
                FConsole.LogGameMode("Difficulty Mode : Beginner");
                break;
            case FDifficultyMode.Advanced:
                FConsole.LogGameMode("Difficulty Mode : Normal");
                break;
            case FDifficultyMode.Pro:
                FConsole.LogGameMode("Difficulty Mode : PRO");
                break;
        }
    }

    /// <summary>
    /// Applies only to the local player's spawn.
    /// </summary>
    public override void SpawnPlayer(FPlayer pl, bool fromCrash = false)
    {
        base.SpawnPlayer(pl, fromCrash);
        FGameModePlayer gmp = this.GetGMPlayer(pl);

        if (pl != null && pl.isLocal && gmp != null)
        {
            // Cancelling first restarts the 1.5 s delay when spawns follow each other quickly, so
            // the streamer stays on custom updates until loading around the new position has
            // begun.
            CancelInvoke("SetCameraUpdate");

            if(GameController.timer != null)
            {
               // The timer is resumed by Update only if it was running here, so a paused timer
               // stays paused after loading.
               timerStatusAtScenarioLoading = GameController.timer.running;

               if(timerStatusAtScenarioLoading)
                    GameController.timer.Pause();
            }

            LoadScenarioAtPosition(pl.actualVehicle.this_transform.position, pl.actualVehicle.this_transform.forward);
            Invoke("SetCameraUpdate", 1.5f);

            // A home that is a carrier locks the vehicle onto its catapult.
            if(pl.actualVehicle != null && pl.actualVehicle.home != null)
            {
                FVehicleHomeLandingStrip_Carrier carrier = pl.actualVehicle.home as FVehicleHomeLandingStrip_Carrier;

                if (carrier != null)
                    carrier.LockOnCatapult(gmp.vehicle);
            }
            else
                Debug.Log("FGameMode RCP SpawnPlayer pl.actualVehicle == null  or pl.actualVehicle.home == null");
        }
    }

    public void LoadScenarioAtPosition(Vector3 pos)
    {
        // Uses a zero view direction.
        LoadScenarioAtPosition(pos, new Vector3(0, 0, 0));
    }

    /// <summary>
    /// Resolves the streamers lazily. The streamer switches to custom updates so it loads around
    /// pos instead of following the camera. loadCheckTime keeps the loading state for at least one
    /// second: started at realtime 10.0, it cannot end before 11.0.
    /// </summary>
    public virtual void LoadScenarioAtPosition(Vector3 pos, Vector3 viewDir)
    {
        if (terrainStreamer == null)
            terrainStreamer = FUnityTerrainGridStreamer.instance;
        if (mainStreamer == null)
            mainStreamer = FGridStreamer.GetStreamer(mainStreamerName);

        MainController.inputController.playerInputLock = true;

        FGridStreamer.updateType = FGridStreamer.UpdateType.Custom;

        scenarioLoading = true;
        LodGrid.fastLoading = true;
        FGridStreamer.SetPlayerPosition(pos, viewDir);
        FGridStreamer.ToggleLODLock(false);

        loadCheckTime = Time.realtimeSinceStartup + 1;

        ToggleScenarioLoadingGUI(true);

    }

    /// <summary>
    /// Invoked by its name string from SpawnPlayer, so renaming it breaks the delayed switch.
    /// </summary>
    public virtual void SetCameraUpdate()
    {
        FGridStreamer.updateType = FGridStreamer.UpdateType.Camera;
    }

    /// <summary>
    /// Acts only when the scene GUI is the plane controller. The game GUI is toggled opposite to
    /// the loading screen unless the pause menu is open.
    /// </summary>
    public virtual void ToggleScenarioLoadingGUI(bool st)
    {
        FGameGUIControllerRC_plane pg = GameController.sceneGUIController as FGameGUIControllerRC_plane;

        if (pg != null)
        {
            pg.ToggleGeneralLoadingScreen(st,"Processing Scenario");
            if(!pg.pauseMenu.actualStatus)
                pg.ToggleGameGUI(!st);
        }
    }

    /// <summary>
    /// Limits the still-loading log to once every 5 s of real time.
    /// </summary>
    private float nextScenarioLoadingLogTime;

    public virtual void Update()
    {
        // Loading ends only when all three hold: it was started, both streamers are idle, and the
        // minimum time has passed. This resumes the timer, releases input, hides the loading
        // screen and turns fast loading off.
        if (scenarioLoading && !IsScenarioLoading() && Time.realtimeSinceStartup > loadCheckTime)
        {
            scenarioLoading = false;

            if (GameController.timer != null && timerStatusAtScenarioLoading)
                GameController.timer.Play();

            MainController.inputController.playerInputLock = false;
            ToggleScenarioLoadingGUI(false);

            LodGrid.fastLoading = false;
        }
        else if( scenarioLoading && IsScenarioLoading() && Time.realtimeSinceStartup > nextScenarioLoadingLogTime)
        {
            Debug.Log("FGameMode_rcp Update Scenario seems to be loading..  Time.timeScale " + Time.timeScale);
            nextScenarioLoadingLogTime = Time.realtimeSinceStartup + 5;
        }
            

        // Players update only after the game has started, but the GUI updates every frame.
        if (gameStarted)
            UpdatePlayers();

        UpdateGUI();
    }

    /// <summary>
    /// Returns true if either found streamer runs its LOD process. A streamer that cannot be found
    /// counts as idle, so with none found this returns false.
    /// </summary>
    public virtual bool IsScenarioLoading()
    {

        if (mainStreamer == null)
            mainStreamer = FGridStreamer.GetStreamer(mainStreamerName);

        if (terrainStreamer == null)
            terrainStreamer = FUnityTerrainGridStreamer.instance;


        if ((terrainStreamer != null && terrainStreamer.IsLODProcessRunning) || (mainStreamer != null && mainStreamer.IsLODProcessRunning) )
            return true;


        return false;
    }

    public override void SetupLocalPlayer()
    {
        base.SetupLocalPlayer();
        HandleVehicleHomeRecordLoading();
    }

    protected virtual void HandleVehicleHomeRecordLoading()
    {
        if (recordLastVehicleHome)
        {
            // The key matches the one written by VehicleAtBase. For example, suffix "A" and
            // saveName "B" give "A_B_sp".
            lastAirstripName = FPlayerPrefs.GetString(MainController.sceneSaveSuffix + "_" + saveName + "_sp", true);

            if(Debug.isDebugBuild)
                Debug.Log("FGameMode HandleVehicleHomeRecordLoading   lastAirstripName =" + lastAirstripName);

            // A saved name is used only if that home still exists in the scene and takes the vehicle.
            FVehicleHome last = lastAirstripName != null ? GameController.vehicleHomesController.GetVehicleHome(lastAirstripName) : null;
            if (last != null && (FGameData.actualVehicle == null || last.CheckVehicle(FGameData.actualVehicle.vehicleType)))
            {
                startPositionName = lastAirstripName;
                localGMPlayer.startPositionName = lastAirstripName;
            }
        }
    }

    /// <summary>
    /// Records whether the timer was running when SpawnPlayer started loading.
    /// </summary>
    protected bool timerStatusAtScenarioLoading;

    #endregion

    #region CLEANUP

    public override void OnDestroy()
    {
        base.OnDestroy();

        if (customScenarioSettings != null)
        {
            SceneControllerGame_rcp3 sc = MainController.sceneController as SceneControllerGame_rcp3;
            if(sc != null && sc.generalScenarioSettings != null)
            {
                sc.generalScenarioSettings.ProcessInfo();
            }
        }
    }

    #endregion
    #region VEHICLE HOME CONTROLLING METHODS

    /// <summary>
    /// Removes the vehicle from its current strip slot and then moves it to the next slot. For
    /// example, with three slots, id 2 becomes 3 and wraps to 0.
    /// </summary>
    public virtual void ChangeSpawnPosition()
    {
        if (GameController.actualPlayerHome != null && localGMPlayer != null && localGMPlayer.player != null && localGMPlayer.player.actualVehicle != null)
        {

            FVehicleHomeLandingStrip strip = GameController.actualPlayerHome as FVehicleHomeLandingStrip;
            FVehicleHomeLandingStrip_Carrier carrier = strip as FVehicleHomeLandingStrip_Carrier;


            if (strip != null)
                strip.RemoveVehicleFromSpawnPosition(localGMPlayer.player.actualVehicle);

            Transform spawnPos = null;

            if (strip != null)
            {

                if (strip.spawnPositions_info != null)
                {
                    localGMPlayer.startPosition_posId++;
                    if (strip.spawnPositions_info.Length <= localGMPlayer.startPosition_posId)
                        localGMPlayer.startPosition_posId = 0;

                    // With an empty slot array the id wraps to 0 and this test fails, so the
                    // fallback below is used.
                    if (strip.spawnPositions_info.Length > localGMPlayer.startPosition_posId)
                        spawnPos = strip.GetSpawnPosition(localGMPlayer.startPosition_posId, localGMPlayer.player.actualVehicle);

                }


                // Used when there is no slot info or the chosen slot returned null.
                if (spawnPos == null)
                    spawnPos = strip.GetSpawnPosition(-1,-1,null);

            }

            if (spawnPos != null)
            {

                localGMPlayer.ResetVehicle(spawnPos.position, spawnPos.rotation);

                if(carrier != null)
                    carrier.LockOnCatapult(localGMPlayer.vehicle);
                    

            }
        }
    }

    /// <summary>
    /// Only carrier homes are repositioned here. The vehicle is reset to the slot
    /// startPosition_posId and locked on the catapult.
    /// </summary>
    public override void SetStartPositions()
    {
        base.SetStartPositions();


        FVehicleHomeLandingStrip strip = GameController.vehicleHomesController.GetVehicleHome(startPositionName) as FVehicleHomeLandingStrip;


        Transform spawnPos = null;

        if (strip != null)
        {
            FVehicleHomeLandingStrip_Carrier carrier = strip as FVehicleHomeLandingStrip_Carrier;

            if (carrier != null)
            {
                spawnPos = strip.GetSpawnPosition(localGMPlayer.startPosition_posId, localGMPlayer.player.actualVehicle);

                localGMPlayer.ResetVehicle(spawnPos.position, spawnPos.rotation);
                carrier.LockOnCatapult(localGMPlayer.vehicle);
            }

        }

    }

    /// <summary>
    /// Saves only homes reached by the local player's vehicle. The pref is written before the base
    /// handling runs.
    /// </summary>
    public override void VehicleAtBase(FVehicleHome bs, VehicleController vehicle)
    {
        if (recordLastVehicleHome && vehicle != null && vehicle.player != null && vehicle.player.isLocal && bs != null)
        {
            lastAirstripName = bs.name;
            FPlayerPrefs.SetString(MainController.sceneSaveSuffix + "_" + saveName + "_sp", lastAirstripName, true);
        }

        base.VehicleAtBase(bs, vehicle);
    }
    #endregion

    #region PLAYER DEAD & MONITORING
    /// <summary>
    /// The GUI is hidden for the local player during playerDeadResetTime. The player is then
    /// respawned with fromCrash set, which repeats the terrain loading in SpawnPlayer.
    /// </summary>
    public override System.Collections.IEnumerator PlayerDeadReset(FPlayer pl)
    {
        if(pl.isLocal)
            GameController.sceneGUIController.ToggleGameGUI(false);

        yield return StartCoroutine(FTools.FWaitForSeconds(playerDeadResetTime));

        if(pl == null)
        {
            Debug.LogError("PlayerDeadReset ERROR player became null during wait for seconds!!!");
            yield break;
        }


        if(pl.isLocal)
            GameController.sceneGUIController.ToggleGameGUI(true);

        SpawnPlayer(pl, true);

        yield break;
    }
    #endregion

    #region SCORE MANAGEMENT
    public override void LocalPlayerFailedGameMode()
    {
        base.LocalPlayerFailedGameMode();

        LocalPlayerFailedGM_Achievements();
    }

    /// <summary>
    /// Base completion runs first. Then the achievement completes if one is configured.
    /// </summary>
    public override void LocalPlayerCompletedGameMode()
    {
        base.LocalPlayerCompletedGameMode();

        LocalPlayerCompletedGM_Achievements();

    }

    public virtual void LocalPlayerCompletedGM_Achievements()
    {
        if (hasAchievement)
            achievement.Complete(true);


    }

    /// <summary>
    /// Does nothing here. Subclasses override it to react to the local player's failure.
    /// </summary>
    public virtual void LocalPlayerFailedGM_Achievements()
    {

    }
    #endregion

}
