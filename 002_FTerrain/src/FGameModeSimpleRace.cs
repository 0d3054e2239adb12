/*
 * Runs a lap-based race game mode on top of FGameMode and can round-trip its whole setup through
 * XML. ToXMLString takes a SimpleRaceSerializedState snapshot of the mode. FromXMLString builds a
 * fresh instance from a Resources template, restoring its settings and re-creating checkpoints,
 * coins and generic objects under named child containers. During play, each final-checkpoint
 * crossing closes a lap in LapCompleted, which records the lap time; the player then either starts
 * the next lap or is handed to the base finish logic. With two or more players, ProcessPlayerOrder
 * re-sorts the player list with PlayerSorter and writes each rank, which the finish scores and end
 * panels read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

public class FGameModeSimpleRace: FGameMode {
/// <summary>
/// XML-serializable snapshot that extends the base game-mode snapshot with the lap settings and the
/// race's own transform; XmlSerializer uses the parameterless constructor to create it when
/// reading.
/// </summary>
[Serializable]
    [XmlRoot("SimpleRaceSerializedState")]
    public new class SimpleRaceSerializedState: FGameMode.FGameModeSerializedState {
        public int laps;
        public bool resetCoinsOnLap;
        public Vector3 sr_position;
        public Quaternion sr_rotation;

        public SimpleRaceSerializedState() {

        }
        /// <summary>
        /// Copies the lap count, the coin-reset flag and the current world position and rotation;
        /// the base constructor fills the shared game-mode fields.
        /// </summary>
        public SimpleRaceSerializedState(FGameModeSimpleRace c): base(c) {
            this.laps = c.laps;
            this.resetCoinsOnLap = c.resetCoinsOnLap;
            this.sr_position = c.transform.position;
            this.sr_rotation = c.transform.rotation;
        }

        public override string ToString() {
            string result;

            // Serializes with the runtime type, so a subclass snapshot writes its own fields too;
            // the XML is written as UTF-8 into memory and then read back as text.
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            using (MemoryStream memStream = new MemoryStream()) {
                XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.UTF8);
                serializer.Serialize(xmlWriter, this);
                // The writer leaves the stream positioned at its end, so it must be rewound or the
                // reader would read nothing.
                memStream.Position = 0;
                using (StreamReader strmReader = new StreamReader(memStream)) {
                    result = strmReader.ReadToEnd();
                }
            }

            return result;
        }
        /// <summary>
        /// Ignores the instance's own fields and parses the given XML into a new snapshot; the
        /// as-cast yields null if the parsed object is not this type.
        /// </summary>
        public SimpleRaceSerializedState FromString(string xml) {

            XmlSerializer serializer = new XmlSerializer(typeof(FGameModeSimpleRace.SimpleRaceSerializedState));

            SimpleRaceSerializedState cloned = null;

            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(xml))) {
                cloned = serializer.Deserialize(memStream) as FGameModeSimpleRace.SimpleRaceSerializedState;
            }

            return cloned;
        }


    }
    /// <summary>
    /// Instantiates a copy of the empty race template from Resources, then copies every stored
    /// setting onto that copy; the loaded prefab itself is left unchanged.
    /// </summary>
    public static FGameModeSimpleRace FromXMLString(string xml) {
        SimpleRaceSerializedState state = new FGameModeSimpleRace.SimpleRaceSerializedState().FromString(xml);

        FGameModeSimpleRace race = null;
        race = Resources.Load<FGameModeSimpleRace>("GameModes/GameMode_Empty_Race");
        race = UnityEngine.Object.Instantiate(race) as FGameModeSimpleRace;

        race.laps = state.laps;
        race.resetCoinsOnLap = state.resetCoinsOnLap;
        race.transform.position = state.sr_position;
        race.transform.rotation = state.sr_rotation;

        // The base snapshot's position and rotation are applied after the race's own, so they are
        // the values the transform keeps.
        race.description = state.description;
        race.transform.position = state.position;
        race.transform.rotation = state.rotation;

        race.scores = state.scores;
        race.saveName = state.saveName;
        race.completeSaveId = state.completeSaveId;
        race.retryRequiresReload = state.retryRequiresReload;
        race.startPositionName = state.startPositionName;
        race.addonHandling = state.addonHandling;
        race.addonResourcesName = state.addonResourcesName;
        race.startCountdownTimer = state.startCountdownTimer;
        race.timeoutBehaviour = state.timeoutBehaviour;
        race.loadDoorsStatus = state.loadDoorsStatus;
        race.gameModeDoorsOnly = state.gameModeDoorsOnly;
        race.openAllDoors = state.openAllDoors;
        race.requiresLandingForCompletition = state.requiresLandingForCompletition;
        race.requiresAllCheckpoints = state.requiresAllCheckpoints;
        race.landingBase = state.landingBase;
        race.endAtFinalCheckpoint = state.endAtFinalCheckpoint;
        race.timeoutGameEnd = state.timeoutGameEnd;
        race.limitLifes = state.limitLifes;
        race.playerLifes = state.playerLifes;
        race.startTimeoutTime = state.startTimeoutTime;
        race.startWithMissionInfos = state.startWithMissionInfos;
        race.startAfterMissionInfos = state.startAfterMissionInfos;
        race.allowNextMission = state.allowNextMission;
        race.startConsoleMessage = state.startConsoleMessage;
        race.timeLeftScorePerSec = state.timeLeftScorePerSec;
        race.checkpointsCompleted = state.checkpointsCompleted;
        race.debugStart = state.debugStart;
        race.allCheckpointsVisible = state.allCheckpointsVisible;


        Transform chkPoints = null;
        Transform coins = null;
        Transform genObjs = null;

        // Finds the prop containers among the template's direct children by exact name; if a
        // container is missing its variable stays null, and props parented to null end up at the
        // scene root.
        for (int i = 0; i < race.gameObject.transform.childCount; i++) {
            Transform child = race.gameObject.transform.GetChild(i);
            if (String.Equals(child.gameObject.name, "Checkpoints")) {
                chkPoints = child;
            }
            if (String.Equals(child.gameObject.name, "Coins")) {
                coins = child;
            }
            if (String.Equals(child.gameObject.name, "GenericObjects")) {
                genObjs = child;
            }

        }

        // Each prop is instantiated from its Resources folder plus the stored prefabName, restored
        // with LoadFrom, then parented and listed; the lists are newly created, so the template's
        // list contents are replaced.
        race.checkpoints = new List<FGameModeCheckpoint>();
        for (int i = 0; i < state.checkpoints.Count; i++) {
            FGameModeCheckpoint cp = null;
            cp = Resources.Load<FGameModeCheckpoint>("GameModes/GameModeProps/Checkpoints/" 
                                                     + state.checkpoints[i].prefabName);
            cp = UnityEngine.Object.Instantiate(cp) as FGameModeCheckpoint;
            cp.LoadFrom(state.checkpoints[i]);

            cp.transform.parent = chkPoints;
            race.checkpoints.Add(cp);
        }

        race.coins = new List<FCoin>();
        for (int i = 0; i < state.coins.Count; i++) {
            FCoin coin = null;
            coin = Resources.Load<FCoin>("GameModes/GameModeProps/Coins/" + state.coins[i].prefabName);
            coin = UnityEngine.Object.Instantiate(coin) as FCoin;
            coin.LoadFrom(state.coins[i]);

            coin.transform.parent = coins;
            race.coins.Add(coin);
        }

        race.genericObjects = new List<FGameModeGenericObject>();
        for (int i = 0; i < state.genericObjects.Count; i++) {
            FGameModeGenericObject genObj = null;
            genObj = Resources.Load<FGameModeGenericObject>("GameModes/GameModeProps/" + state.genericObjects[i].prefabName);
            genObj = UnityEngine.Object.Instantiate(genObj) as FGameModeGenericObject;
            genObj.LoadFrom(state.genericObjects[i]);

            genObj.transform.parent = genObjs;
            race.genericObjects.Add(genObj);
        }

        // Progress counters are restored last, after all props exist.
        race.actualCheckId = state.actualCheckId;
        race.nextCheckId = state.nextCheckId;
        race.gatherCoinsOnAwake = state.gatherCoinsOnAwake;
        race.totalCoins = state.totalCoins;
        race.collectedCoins = state.collectedCoins;

        return race;
    }
    public SimpleRaceSerializedState ToSerializedState() {
        return new SimpleRaceSerializedState(this);
    }
    /// <summary>
    /// Builds a new snapshot on every call, so the XML reflects the race at that moment.
    /// </summary>
    public string ToXMLString() {
        SimpleRaceSerializedState state = ToSerializedState();
        return state.ToString();
    }

    public bool displayLapsOnConsole;
    public bool resetCoinsOnLap;
    /// <summary>
    /// The number of laps compared against in FinalCheckpointReached.
    /// </summary>
    public int laps = 1;
    /// <summary>
    /// Stays -1 until PreGameModeStart sets it to 0; afterwards it follows the highest lap count
    /// reached by any player.
    /// </summary>
    public int actualLap = -1;

    public FGameModePlayer[] orderedPlayers;
    private bool playerOrderInvoke = false;
    /// <summary>
    /// Seconds between player re-orderings.
    /// </summary>
    public float playerOrderUpdateRate = 0.5f;
    /// <summary>
    /// Given to any player that has no track info of its own when players spawn.
    /// </summary>
    public FAiTrackInfo defaultTrackInfo;

    public string raceTrackName;
    public FRaceTrack raceTrack;

    public Color routeLineColor = Color.white;
    public bool drawRoute = false;

    private System.Collections.Generic.IComparer<FGameModePlayer> comparer;

    /// <summary>
    /// Searches this object and all its descendants for a BoxCollider whose GameObject name matches
    /// exactly; returns the first match, or null.
    /// </summary>
    private BoxCollider FindChildByName(GameObject go, string childName) {
        BoxCollider[] boxColliders = go.GetComponentsInChildren<BoxCollider>();

        for (int i = 0; i < boxColliders.Length; i++) {
            if (String.Equals(boxColliders[i].gameObject.name, childName)) {
                return boxColliders[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Looks the track up by scene object name only when none was assigned; if no object has that
    /// name, raceTrack stays null.
    /// </summary>
    public override void Start() {
        base.Start();
        if (raceTrack == null && !String.IsNullOrEmpty(raceTrackName)) {
            GameObject raceTrackGO = GameObject.Find(raceTrackName);
            if (raceTrackGO != null) {
                raceTrack = raceTrackGO.GetComponent<FRaceTrack>();
            }
        }
    }
    /// <summary>
    /// Waits for the base pre-start coroutine to finish, then zeroes the race's lap count and every
    /// player's lap count.
    /// </summary>
    public override IEnumerator PreGameModeStart() {
        yield return StartCoroutine(base.PreGameModeStart());

        actualLap = 0;
        for (int i = 0; i < players.Count; i++) {
            players[i].actualLap = 0;
        }
    }
    /// <summary>
    /// Sets up the status bar only when the scene has one; both time fields are driven by the
    /// shared GameController timer, not by the per-player lap timers.
    /// </summary>
    public override void GUISetup() {
        FGUIStatusDisplayType[] displayTypes =
            new FGUIStatusDisplayType[]
            {
                FGUIStatusDisplayType.Battery,
                FGUIStatusDisplayType.Health,
                FGUIStatusDisplayType.TimeElapsed,
                FGUIStatusDisplayType.TimeRemaining
            };


        if (GameController.sceneGUIController.statusBar != null) {
            GameController.sceneGUIController.SetupStatusBar(displayTypes);
            GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeElapsed,
                                                                      GameController.timer);
            GameController.sceneGUIController.statusBar.SetupTimer(FGUIStatusDisplayType.TimeRemaining,
                                                                      GameController.timer);
        }
    }
    /// <summary>
    /// Gives every player a running lap timer and creates one where it is missing. Ordering is
    /// scheduled only for two or more players: first after 0.1 s, then every playerOrderUpdateRate
    /// seconds.
    /// </summary>
    public override void PublicStart() {
        base.PublicStart();

        for (int i = 0; i < players.Count; i++) {
            if (players[i].mainTimer == null) {
                players[i].mainTimer = new FTimer();
            }
            players[i].mainTimer.StartTimerCO();
        }

        if (this.playerOrderInvoke) {
            this.CancelInvoke("ProcessPlayerOrder");
        }
        if (players.Count > 1) {
            this.InvokeRepeating("ProcessPlayerOrder", 0.1f, playerOrderUpdateRate);
        }
    }
    /// <summary>
    /// Restarts checkpoint progress for a new lap: rebuilds the checkpoints, points the local
    /// player at checkpoint 0, and puts coins back when resetCoinsOnLap is set.
    /// </summary>
    public void LapReset() {
        CheckpointSetup();
        nextCheckId = 0;
        SetActualCheckpoint(nextCheckId, localGMPlayer);
        if (resetCoinsOnLap) {
            ResetCoins();
        }
    }
    /// <summary>
    /// Fills in track info and the race track on each player before the base spawn runs, so spawned
    /// players already have both.
    /// </summary>
    public override void SpawnPlayers() {
        for (int i = 0; i < players.Count; i++) {
            if (players[i].trackInfo == null) {
                players[i].trackInfo = defaultTrackInfo;
            }
            players[i].raceTrack = raceTrack;
        }
        base.SpawnPlayers();
    }
    /// <summary>
    /// LapCompleted runs before the increment, so the score it names belongs to the lap being
    /// closed. A player finishes only once their count exceeds laps: with laps = 3 the count goes
    /// 1, 2, 3, 4, and the base finish runs on the crossing that reaches 4.
    /// </summary>
    public override void FinalCheckpointReached(FPlayer player) {
        FGameModePlayer tmpPl = GetGMPlayer(player);
        if (tmpPl == null) {
            Debug.LogError("No Player !!");
            return;
        }

        this.LapCompleted(tmpPl); 

        tmpPl.actualLap = tmpPl.actualLap + 1;
        if (tmpPl.actualLap > this.actualLap) {
            this.actualLap = this.actualLap + 1;
        }
        if (this.actualLap > laps) {
            Debug.Log("Race should be finished, somebody completed all laps");
        }
        if (tmpPl.actualLap > this.laps) {
            Debug.Log("PLayer Finished Laps " + player.name);
            base.FinalCheckpointReached(player);
        } else {


            if (player.isLocal && this.displayLapsOnConsole) {
                // With laps = 3 and actualLap = 1 this shows 3 laps remaining.
                int remainingLaps = this.laps - tmpPl.actualLap + 1;
                string laptext = "Laps remaining: " + remainingLaps;
                FConsole.LogGameMode(laptext);
            }
            NewLapStart(tmpPl);
        }

    }
    /// <summary>
    /// Records the closed lap under mask 1, which ProcessRaceScores reads later; the first close is
    /// named "Lap 1 TIME" because actualLap is still 0 at that point. A bestLap of 0 means none has
    /// been recorded yet, so the first nonzero time replaces it. When laps is 0 no lap scores are
    /// written, but the timer is always replaced with a new one that has not been started;
    /// NewLapStart starts it.
    /// </summary>
    public virtual void LapCompleted(FGameModePlayer tmpPl) {
        if (this.laps > 0) {
            AddScore(tmpPl, "Lap " + (tmpPl.actualLap + 1) + " TIME", tmpPl.mainTimer.elapsedTime, 1, FGameModeScoreType.Time);
            if (tmpPl.mainTimer.elapsedTime < tmpPl.bestLap || (tmpPl.bestLap == 0 && tmpPl.mainTimer.elapsedTime != 0f)) {
                tmpPl.bestLap = tmpPl.mainTimer.elapsedTime;
            }
            if (tmpPl.player.isLocal && this.displayLapsOnConsole) {
                string laptext = "Last Lap : " + tmpPl.GetScore("Lap " + (tmpPl.actualLap + 1) + " TIME").GetFormatted();
                FConsole.LogGameMode(laptext);
            }
        }

        tmpPl.mainTimer.Stop();
        tmpPl.mainTimer.TimerReset();
        tmpPl.mainTimer = new FTimer();
    }
    /// <summary>
    /// Restarts the player's lap timer; only a local player's new lap also resets checkpoints and
    /// the GUI.
    /// </summary>
    public virtual void NewLapStart(FGameModePlayer pl) {
        pl.mainTimer.StartTimerCO();
        if (pl.player.isLocal) {
            LocalPlayerNewLapStart();
        }
    }
    /// <summary>
    /// LapReset runs only in local-player-centric mode, but the local player is pointed back at
    /// checkpoint 0 either way.
    /// </summary>
    public virtual void LocalPlayerNewLapStart() {
        if (localPlayerCentric) {
            LapReset();
        }
        SinglePlayerGUIUpdate(localGMPlayer);

        SetActualCheckpoint(0, localGMPlayer);
    }
    public void SinglePlayerGUIUpdate(FGameModePlayer pl) {

    }
    public override void CheckpointReached(FGameModeCheckpoint ck, FPlayer player, int id) {
        base.CheckpointReached(ck, player, id);
    }
    /// <summary>
    /// Sorts the shared players list in place with PlayerSorter, which is created once and reused,
    /// then writes 1-based ranks in the new order, so players[0] gets rank 1.
    /// </summary>
    public virtual void ProcessPlayerOrder() {
        if (this.orderedPlayers == null || this.orderedPlayers.Length != players.Count) {
            this.orderedPlayers = new FGameModePlayer[players.Count];
        }
        if (comparer == null) {
            comparer = new PlayerSorter(this);
        }
        players.Sort(comparer);

        for(int i = 0; i < players.Count; i++) {
            players[i].rank = i + 1;
        }

    }

    /// <summary>
    /// ToggleAI(true) runs on every call, but when hasCompletedGM is already true the method
    /// returns before any scores are written. Total Time comes from the global timer and Final Rank
    /// from the fresh ordering.
    /// </summary>
    public override void GameModeCompletedBy(FPlayer player) {
        FGameModePlayer tmpPl = GetGMPlayer(player);
        tmpPl.ToggleAI(true);
        if (tmpPl.hasCompletedGM) {
            return;
        }
        SetScore(tmpPl, "Total Time", GameController.timer.elapsedTime);
        // The order at the finish (the repeating order runs only with two racers or more).
        ProcessPlayerOrder();
        SetScore(tmpPl, "Final Rank", (float)tmpPl.rank);
        tmpPl.mainTimer.TimerReset();
        base.GameModeCompletedBy(player);
    }
    public override void ComputeGeneralScores() {

        base.ComputeGeneralScores();
    }
    /// <summary>
    /// Adds the race scores before the base class computes general scores for this player.
    /// </summary>
    public override void ComputeGeneralScoresForPlayer(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        ProcessRaceScores(tmpPl);
        base.ComputeGeneralScoresForPlayer(pl);
    }
    /// <summary>
    /// Stores the smallest mask-1 value, which is the fastest of the lap times LapCompleted added,
    /// as Best Lap. For laps of 62.4, 58.1 and 60.0 it stores 58.1. Nothing happens for a null
    /// player or when laps is 0.
    /// </summary>
    public virtual void ProcessRaceScores(FGameModePlayer tmpPl) {

        if (tmpPl != null && laps > 0) {
            // find best lap:

            List<FGameModeStat> scoresWithMask = tmpPl.GetScoresWithMask(1);
            int bestLapIndex = -1;
            for (int i = 0; i < scoresWithMask.Count; i++) {
                if (bestLapIndex == -1) {
                    bestLapIndex = i;
                    continue;
                }

                if (scoresWithMask[i].value < scoresWithMask[bestLapIndex].value) {
                    bestLapIndex = i;
                }
            }

            if (bestLapIndex != -1) {
                SetScore(tmpPl, "Best Lap", scoresWithMask[bestLapIndex].value);
            } else {
                Debug.LogError("No best lap found, which should be impossible... ERROR!");
            }
        }

    }
    /// <summary>
    /// Best Lap is computed here as well, so success scoring sees it.
    /// </summary>
    public override void ComputeSuccessScores(FPlayer pl)
    {
        FGameModePlayer tmpPl = GetGMPlayer(pl);
        ProcessRaceScores(tmpPl);
        base.ComputeSuccessScores(pl);
    }
    public override void LocalPlayerGameCompletedGUIDisplay() {
        FConsole.LogGameMode("Congratulations");
        // The local player's rank is passed as the panel's second text.
        GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Congratulations !", "" + localGMPlayer.rank, this, string.Empty);

    }
    /// <summary>
    /// The failure panel appears after endGameWaitTime seconds, through a name-based Invoke of
    /// FailGUIDisp.
    /// </summary>
    public override void LocalPlayerFailedGameModeGUIDisplay() {
        FConsole.LogGameMode("Not first...");

        Invoke("FailGUIDisp", endGameWaitTime);
    }
    public void FailGUIDisp() {
        GameController.sceneGUIController.gameEndPanel.ShowFirstPanel("Failure!", "" + localGMPlayer.rank, this, string.Empty);
    }

    /// <summary>
    /// Does nothing until the game has ended; door unlocks are saved only on success and only when
    /// the door list is not empty.
    /// </summary>
    public override void GameModeEndDisplay() {
        if (!this.gameEnded) {
            return;
        }
        if (succeeded) {
            GameController.sceneGUIController.gameEndPanel.ShowEndScreen(allowNextMission, succeeded, name, this, localGMPlayer.scores);
        } else {
            GameController.sceneGUIController.gameEndPanel.ShowEndScreen(allowNextMission, succeeded, name, this, localGMPlayer.scores);
        }
        if (succeeded && doorsToOpen != null && doorsToOpen.Count > 0) {
            GameController.doorController.SaveDoorUnlock(doorsToOpen);
        }


    }

 }
 /// <summary>
 /// Ranks players by more laps first, then by higher next checkpoint id, then by smaller squared
 /// distance to that checkpoint; a negative result puts x ahead.
 /// </summary>
 public class PlayerSorter : IComparer<FGameModePlayer> {
    public FGameMode gameMode;
    public PlayerSorter(FGameMode gm) {
        this.gameMode = gm;
    }

    #region IComparer<FGameModePlayer> Members
    public int Compare(FGameModePlayer x, FGameModePlayer y) {
        
        // The arguments are swapped to get descending order: x on lap 3 and y on lap 2 gives -1,
        // so x ranks ahead.
        int returnValue = y.actualLap.CompareTo(x.actualLap);
        if (returnValue == 0) {
            returnValue = y.nextCheckpointId.CompareTo(x.nextCheckpointId);
            if (returnValue == 0) {
                // Both players are heading for the same checkpoint here; squared distances skip
                // the square root but keep the order, so 16 against 25 ranks x first.
                // nextCheckpointId must be a valid index into gameMode.checkpoints.
                Vector3 xDist = x.player.transform.position - gameMode.checkpoints[x.nextCheckpointId].transform.position;
                Vector3 yDist = y.player.transform.position - gameMode.checkpoints[y.nextCheckpointId].transform.position;
                float xMag = xDist.sqrMagnitude;
                float yMag = yDist.sqrMagnitude;

                returnValue = xMag.CompareTo(yMag);
            }
        }
       

        return returnValue;
    }

    #endregion
 }
