/*
 * Drives the game end to end: each test boots and logs in through ProgramTest, picks a game mode
 * and level through the menu, then plays the round by clicking the HUD's panels, setting stick
 * inputs and putting the vehicle straight onto gates, coins, strips and targets, and asserts on
 * scores, saved progress, panels and sounds. The helpers build on each other: Choose loads the
 * level, PressPlay starts the round and Hover stills the plane, after which FlyTo, FlyThrough,
 * FlyLaps and LandAt move it by placing it and running the engine loop briefly. All shared state
 * is the game's static state (GameController, MainController, FPlayerPrefs), which the constructor
 * and Dispose reset where this class touches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game modes, from the menu to their end panel: the program starts,
    /// the pilot picks a game mode and level in the menu and presses Play, and each round is played
    /// through the pause/start panel, the HUD, the end panel, the sticks and the vehicle passing the
    /// modes' triggers.
    /// </summary>
    public class GameModeTests : ProgramTest
    {
        const string Menu = "MenuGUI/UI Root/";
        /// <summary>
        /// Aliases of catalogue and scene-builder names, so the tests read as the menu's choices;
        /// Scenario is also the scene name Application.loadedLevelName reports once a level has
        /// loaded, which Choose and the retry tests check.
        /// </summary>
        const string Scenario = GameCatalogue.Scenario;
        const string FreeFlight = GameCatalogue.FreeFlight;
        const string Morning = GameCatalogue.Level;
        const string Runway = GameSceneBuilder.StartHome;
        const string Hangar = GameSceneBuilder.Hangar;
        const string FarmStrip = GameSceneBuilder.FarmStrip;
        const string Carrier = GameSceneBuilder.Carrier;
        const string DoubleTapFire = GameSceneBuilder.DoubleTapFireTip;
        const string GateRun = GameCatalogue.GateRun;
        const string Race = GameCatalogue.Race;
        const string Sprint = GameCatalogue.Sprint;
        const string Circuit = GameCatalogue.Circuit;
        const string Marathon = GameCatalogue.Marathon;
        const string Rodeo = GameCatalogue.Rodeo;
        const string Duel = GameCatalogue.Duel;
        const string CoinRace = GameCatalogue.CoinRace;
        const string School = GameCatalogue.FlightSchool;
        const string RaceSave = GameCatalogue.RaceSave;
        const string SchoolSave = GameCatalogue.SchoolSave;
        /// <summary>
        /// Used only as a loose bound in the marathon test: the time left after the first gate must
        /// lie between 1 second and twice this value.
        /// </summary>
        const float MarathonTime = GameCatalogue.MarathonTime;

        /// <summary>
        /// Every status raised by onGameStartStatusChange, in the order raised, duplicates kept;
        /// xUnit makes a new instance for each test, so the list holds only this test's statuses.
        /// </summary>
        readonly List<int> startStatuses = new List<int>();

        public GameModeTests()
        {
            // Cleared before each test so that any timer read later, such as elapsedTime or
            // remainingTime, comes from this test's round and not from a static left by an earlier
            // one.
            GameController.timer = null;
            // The event is static, so the handler must come off again in Dispose; left attached,
            // it would keep adding to this instance's list during later tests.
            GameController.onGameStartStatusChange += RecordStatus;
        }

        public override void Dispose()
        {
            // Detached before the base Dispose runs, so nothing raised while the program shuts
            // down lands in this test's list.
            GameController.onGameStartStatusChange -= RecordStatus;
            // The aim mode a round leaves on is kept for the program's next round, not a next program.
            GameController.aimModeStatus = false;
            // Called last, after this class has put back the static state it changed.
            base.Dispose();
        }

        /// <summary>
        /// Appends as raised; no filtering, so a status raised twice shows twice and would break
        /// the exact sequence the first test expects.
        /// </summary>
        void RecordStatus(int status)
        {
            startStatuses.Add(status);
        }

        #region playing

        /// <summary>
        /// The user's clicks in the menu (DemoScript's): Single player or Multiplayer, the scenario,
        /// game mode (with realistic physics, if asked), level and vehicle wanted, and Play. Returns
        /// once the level's game mode is loaded in the game scene.
        /// </summary>
        static void Choose(string mode, string level, bool multiplayer = false, string vehicle = GameCatalogue.Vehicle, bool realistic = false)
        {
            // The first button depends on multiplayer: the duel and formation tests pass true to
            // go through MultiplayerButton; realistic adds RealisticModeButton to the clicks.
            DemoScript.ChooseAndPlay(mode, multiplayer ? "MultiplayerButton" : "SinglePlayerButton", level, vehicle, realistic ? "RealisticModeButton" : null);
            // All four parts are needed: the scene name alone could match while the game mode, the
            // actual track or the start status still belong to an earlier load, so the wait ends
            // only once this level's mode is at least GameModeLoaded.
            Until(() => Application.loadedLevelName == Scenario && GameMode != null && FGameData.actualTrack.name == level
                && GameController.startStatus >= FGameStartStatus.GameModeLoaded);
        }

        /// <summary>
        /// Each of these shortcuts reads the static game state anew on every call, so after a retry
        /// or a level change they return the new round's objects; a test that compares rounds keeps
        /// the old one in a local first.
        /// </summary>
        static FGameMode GameMode
        {
            get { return GameController.gameMode; }
        }

        static FGameModePlayer Local
        {
            // Needs a loaded game mode: read before GameMode exists, this throws a
            // NullReferenceException.
            get { return GameMode.localGMPlayer; }
        }

        static VehicleController Vehicle
        {
            get { return GameController.localPlayer.actualVehicle; }
        }

        static FGameGUIControllerRC Hud
        {
            get { return GameController.sceneGUIController; }
        }

        static FGUIPauseMenu PauseMenu
        {
            get { return Hud.pauseMenu; }
        }

        static FGUIGameEndPanel EndPanel
        {
            get { return Hud.gameEndPanel; }
        }

        static FInputController Sticks
        {
            get { return MainController.inputController; }
        }

        /// <summary>
        /// Looks up a direct child path under the panel; Transform.Find returns null when the name
        /// is absent, so a wrong name ends in a NullReferenceException here rather than a failed
        /// assertion.
        /// </summary>
        static dfControl ButtonOf(Component panel, string name)
        {
            return panel.transform.Find(name).GetComponent<dfControl>();
        }

        static float Score(string name)
        {
            // The name must be one the mode keeps, such as "Total Time", "Kills" or "Score"; the
            // value is a float, so tests compare with 1f, 500f and so on.
            return Local.GetScore(name).value;
        }

        static string ArcadeSuffix
        {
            // Progress keys are split by physics mode: with arcade physics on, a key such as
            // RaceSave is read and written as RaceSave followed by arcadeModeSuffix; with it off,
            // the bare key is used.
            get { return MainController.arcadePhysics ? MainController.arcadeModeSuffix : ""; }
        }

        static int Progress(string key)
        {
            // Reads the same suffixed key Played writes, with the same true flag, so a value
            // written by one is the value read by the other in the same physics mode.
            return FPlayerPrefs.GetInt(key + ArcadeSuffix, true);
        }

        /// <summary>
        /// The pilot's progress from earlier rounds.
        /// </summary>
        static void Played(string key, int progress)
        {
            // Writes under the key for the physics mode current at the call, so a test that wants
            // a mode must set it before this call, as the progress test does with
            // SetArcadePhysics(false).
            FPlayerPrefs.SetInt(key + ArcadeSuffix, progress, true);
        }

        static bool AtStartPanel(string level)
        {
            // Hud is tested first so the short-circuit keeps PauseMenu from being read while the
            // game scene's GUI does not exist yet, as happens during loading and after a retry.
            return Hud != null && PauseMenu.gameModeStartMode && PauseMenu.actualStatus && FGameData.actualTrack.name == level && GameMode != null
                && GameController.startStatus >= FGameStartStatus.GameModeLoaded;
        }

        static void PressPlay()
        {
            // The click comes only once the start panel is up in its game-mode-start state;
            // gameStarted is then awaited because the round starts after its start countdown, not
            // at the click.
            Until(() => PauseMenu.gameModeStartMode && PauseMenu.actualStatus);
            Click(PauseMenu.playButton);
            Until(() => GameMode.gameStarted);
            // Stills the plane as soon as the round starts, so it does not fall or drift away from
            // where the following steps put it.
            Hover();
        }

        static void Play(string mode, string level)
        {
            // Only for modes whose start panel just has Play; the cargo and rocket tests click
            // their briefings' buttons instead, and the carrier test clicks Play itself so the
            // plane is not stilled.
            Choose(mode, level);
            PressPlay();
        }

        /// <summary>
        /// The plane holds still in the air: the physics stand-in has no collision solver, so it
        /// goes from gate to gate by being put there.
        /// </summary>
        static void Hover()
        {
            // Only gravity and linear velocity are changed: angular velocity and isKinematic stay
            // as they were, which Hold sets where a vehicle must also keep its heading.
            Vehicle.this_rigidbody.useGravity = false;
            Vehicle.this_rigidbody.velocity = Vector3.zero;
        }

        static void FlyTo(Vector3 position)
        {
            Hover();
            // Rigidbody and transform are both set so the body and the object agree at once; the
            // 0.2 seconds of engine loop then let triggers at the new place see the vehicle.
            Vehicle.this_rigidbody.position = position;
            Vehicle.this_transform.position = position;
            EngineLoop.RunFor(0.2f);
        }

        /// <summary>
        /// A vehicle held still, level, at position.
        /// </summary>
        static void Hold(VehicleController vc, Vector3 position)
        {
            // Kinematic so physics no longer moves it; the identity rotation points it along world
            // +z, which the gun test relies on when it puts the red plane 60 units further along
            // z, straight ahead.
            vc.this_rigidbody.isKinematic = true;
            vc.this_transform.rotation = Quaternion.identity;
            vc.this_transform.position = position;
        }

        static void FlyThrough(Component trigger)
        {
            // Going into the trigger and then 200 units above it makes the vehicle enter and then
            // leave; a second FlyThrough of the same trigger is a fresh pass, which the coin tests
            // use to show a coin counts once.
            FlyTo(trigger.transform.position);
            FlyTo(trigger.transform.position + new Vector3(0f, 200f, 0f));
        }

        static void FlyLaps(int laps)
        {
            // A lap here is gate 0 then gate 1, so two FlyLaps(1) calls, or one FlyLaps(2),
            // complete a two-lap race such as the Sprint.
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;
            for (int i = 0; i < laps; i++)
            {
                FlyThrough(gates[0]);
                FlyThrough(gates[1]);
            }
        }

        static Transform Home(string home)
        {
            // Looks up the home by its name in the scene; the tests use the scene builder's names
            // such as Hangar, FarmStrip and Carrier.
            return GameController.vehicleHomesController.GetVehicleHome(home).transform;
        }

        static void LandAt(string home)
        {
            // The vehicle is put 5 units above the home and held there for FlyTo's 0.2 seconds; no
            // approach is flown, the landing triggers alone decide what counts.
            FlyTo(Home(home).position + new Vector3(0f, 5f, 0f));
        }

        /// <summary>
        /// The round ended for the pilot with a success, its progress saved.
        /// </summary>
        static void Completed(string save, int progress = 1)
        {
            // The exact title text, spaces included, is what a success shows; failures in the
            // marathon and duel tests show "Failure!" instead.
            Assert.Equal("Congratulations !", EndPanel.firstPanelTitle.Text);
            // The default 1 is the progress after a first success; the lesson tests pass 3 where
            // earlier lessons already stand at 2.
            Assert.Equal(progress, Progress(save));
        }

        static void UntilEndScreen()
        {
            // The end panel opens on its first panel; the second one comes after, so tests that
            // read the first panel's title or player info do so before this wait.
            Until(() => EndPanel.actualStatus && EndPanel.secondPanel.IsVisible);
        }

        /// <summary>
        /// No shown label of the HUD reads dfGUI's "Label": one the game writes later starts empty.
        /// </summary>
        static void NoLabelReadsLabel()
        {
            // Only visible labels count, so a hidden label still reading "Label" does not fail a
            // test.
            Assert.DoesNotContain(Hud.GetComponentsInChildren<dfLabel>(), l => l.IsVisible && l.Text == "Label");
        }

        /// <summary>
        /// A stick held for a moment.
        /// </summary>
        static void Stick(InputId input, float value)
        {
            // The value stays set after the 0.2 seconds; Sweep and Press bring it back to 0, but a
            // lone Stick call leaves the stick where it was put.
            Sticks.SetInput(input, value);
            EngineLoop.RunFor(0.2f);
        }

        /// <summary>
        /// A stick to one end, the other, and back to the middle.
        /// </summary>
        static void Sweep(InputId input)
        {
            // Each position is held 0.2 seconds, so a sweep takes 0.6 seconds and ends centred.
            Stick(input, 1f);
            Stick(input, -1f);
            Stick(input, 0f);
        }

        static void Press(InputId input)
        {
            // One tap: full for 0.2 seconds, then released for 0.2 seconds, so each press takes
            // 0.4 seconds of game time.
            Stick(input, 1f);
            Stick(input, 0f);
        }

        /// <summary>
        /// The lesson's window in the comic bubble, accepted.
        /// </summary>
        static void Accept(string title)
        {
            FGUIComicBubbleController bubble = Hud.comicBubble;
            Until(() => bubble.acceptWindowVisible);
            // The title is checked before accepting, so a lesson step out of order fails at the
            // step where it happens rather than later.
            Assert.Equal(title, bubble.acceptTitleLabel.Text);
            Click(ButtonOf(bubble.acceptWindow, "AcceptButton"));
        }

        static void UntilBubble(string text)
        {
            // A partial match on the bubble's text, so only a telling part of a long message needs
            // to be given.
            Until(() => Hud.comicBubble.bubbleVisible && Hud.comicBubble.messageLabel.Text.Contains(text));
        }

        /// <summary>
        /// Another pilot in the round, on the red team, flying the chosen vehicle.
        /// </summary>
        static FPlayer Opponent(string name)
        {
            // Built through the engine loop as a remote AI player on the red team; it must be
            // added after the game mode has loaded and before Play so it spawns with the round.
            FPlayer pilot = EngineLoop.Build(() => GameHost.Make<FPlayer>(name, null, p =>
            {
                p.PlayerName = name;
                p.isLocal = false;
                p.isAi = true;
                p.wantedTeamIdentifier = "red";
            }));
            // The opponent gets the same vehicle resource as the local pilot,
            // FGameData.actualVehicle.
            GameMode.AddPlayer(new FGameModePlayer { player = pilot, vehicleRes = FGameData.actualVehicle });
            return pilot;
        }

        #endregion

        [Fact]
        public void PlayInTheMenuBringsUpTheGameSceneAndTheStartPanelsPlayStartsItsMode()
        {
            BootAndLogIn();

            // Choose returns at GameModeLoaded; the further wait is for the start panel itself to
            // be open for this level.
            Choose(FreeFlight, Morning);
            Until(() => AtStartPanel(Morning));

            Assert.IsType<FGameMode_FreeFlight_rcp3>(MainController.gameModeHandler.actualGameModeLevel);
            Assert.Same(MainController.gameModeHandler.actualGameModeLevel, GameMode);
            // By the time the start panel is up, exactly these three statuses must have been
            // raised, in this order, with none repeated.
            Assert.Equal(new[] { FGameStartStatus.NotSetUp, FGameStartStatus.VehicleSpawned, FGameStartStatus.GameModeLoaded }, startStatuses);
            Assert.Equal("Play", PauseMenu.playButton_label.Text);
            Assert.NotNull(GameController.cameraController);
            Assert.Equal(Runway, Vehicle.home.name);
            Assert.False(GameMode.gameStarted);
            // The pilot's input stays locked until Play is pressed, so sticks do nothing on the
            // start panel.
            Assert.True(MainController.inputController.playerInputLock);

            Click(PauseMenu.playButton);
            float pressed = Time.time;
            // The panel closes at the click, while the start countdown is still running.
            Assert.False(PauseMenu.actualStatus);
            Until(() => GameMode.gameStarted);
            // With a countdown of 3 seconds, say, gameStarted must come no sooner than 3 seconds
            // after the click.
            Assert.True(Time.time - pressed >= GameMode.startCountdownTimer);
            EngineLoop.RunFor(1f);

            Assert.Equal(FGameStartStatus.GameModeReady, startStatuses.Last());
            NoLabelReadsLabel();
            Assert.False(MainController.inputController.playerInputLock);
            Assert.False(GameController.playerVehicleLock);
            Assert.True(GameController.timer.running);
            // After 1 second of engine loop the round's timer reads between 0.9 and 1.1 seconds,
            // the margin allowing for frame steps.
            Assert.InRange(GameController.timer.elapsedTime, 0.9f, 1.1f);
        }

        [Fact]
        public void GateRunEndsWithTheLandingAfterTheGateAndShowsTheEndPanel()
        {
            BootAndLogIn();
            Play(GateRun, GateRun);

            // Landing at the hangar before the gate does nothing: the round only ends with a
            // landing after the gate.
            LandAt(Hangar);
            Assert.False(GameMode.gameEnded);

            FlyThrough(GameMode.checkpoints[0]);
            // Passing the gate makes the hangar the current target.
            Assert.Same(Home(Hangar).gameObject, GameController.actualTarget);
            LandAt(Hangar);

            Assert.True(EndPanel.firstPanel.IsVisible);
            // A finished gate run sets its own progress key to 1.
            Completed(GameCatalogue.GateRunPrefab);
            UntilEndScreen();
            Assert.True(GameMode.gameEnded);
            Assert.Equal("GateRun", EndPanel.title_disp.Text);
            Assert.Equal("THE END", EndPanel.rightButton.Text);
            Assert.False(Hud.gameGUIStatus);
        }

        [Fact]
        public void SimpleRaceStartsOnTheLightsCountsGatesInOrderOverItsLapsRanksThePilotAndUnlocksTheNextLevel()
        {
            BootAndLogIn();
            // Circuit is the level after the Sprint; it starts locked and the test shows it
            // unlocked by the Sprint's success.
            FGameModeLevelInfo circuit = FGameData.instance.scenarios[0].GetGameMode(Race).GetTrack(Circuit);
            Assert.False(circuit.IsAvailable());
            Choose(Race, Sprint);
            // It starts on the start lights: red, yellow, then green with the horn.
            Click(PauseMenu.playButton);
            FStartLightsController lights = GameController.startLightsController;
            Renderer lamp = lights.singleStartLights[0].glassRenderer[0];
            // The lamp watched is the first glass of the first start light; each colour is awaited
            // within its own time.
            Until(() => lamp.sharedMaterial == lights.glass_RedMaterial, 5f);
            Until(() => lamp.sharedMaterial == lights.glass_YellowMaterial, 2f);
            // Yellow is not the start: the round starts only at green.
            Assert.False(GameMode.gameStarted);
            Until(() => GameMode.gameStarted, 3f);
            Assert.Same(lights.glass_GreenMaterial, lamp.sharedMaterial);
            Assert.Same(lights.startSound.clip, lights.sndEmitter.audioSource.clip);
            Assert.True(lights.sndEmitter.audioSource.isPlaying);
            Hover();

            FlyLaps(1);
            // After gates 0 and 1 the first lap is done and the race goes on, gate 0 active again
            // for the second lap.
            Assert.Equal(1, Local.actualLap);
            Assert.False(GameMode.gameEnded);
            Assert.True(GameMode.checkpoints[0].isActive);

            FlyLaps(1);
            Until(() => EndPanel.actualStatus);
            // Read once the end panel opens, so the same formatted text can be compared with the
            // panel's player info and the leaderboard below.
            string total = Local.GetScore("Total Time").GetFormatted();
            Assert.Equal(DemoScript.PilotName, EndPanel.firstPanel_playerInfoDisplay.playerNameDisp.Text);
            Assert.Equal(total, EndPanel.firstPanel_playerInfoDisplay.playerTotalTimeDisp.data.Text);
            NoLabelReadsLabel();
            UntilEndScreen();

            float lap1 = Score("Lap 1 TIME");
            float lap2 = Score("Lap 2 TIME");
            Assert.True(lap1 > 0f && lap2 > 0f);
            // Best Lap is the smaller of the two laps; Total Time is their sum within 0.05
            // seconds, for example 20.3 and 19.8 giving 40.1.
            Assert.Equal(Math.Min(lap1, lap2), Score("Best Lap"));
            Assert.Equal(lap1 + lap2, Score("Total Time"), 0.05f);
            // A first Sprint success sets the race progress to 1, which is what makes the circuit
            // available.
            Assert.Equal(1, Progress(RaceSave));
            Assert.True(circuit.IsAvailable());
            Assert.Equal("Next level", EndPanel.rightButton.Text);
            Assert.Contains(EndPanel.statsDisplay, d => d.nameLabel.Text == "Best Lap" && d.control.IsVisible);
            // The racer alone finishes first.
            Assert.Contains(EndPanel.statsDisplay, d => d.nameLabel.Text == "Final Rank" && d.valueLabel.Text == "1" && d.control.IsVisible);
            Assert.Equal(Local.GetScore("Best Lap").GetFormatted(), EndPanel.playerInfoDisplay.playerBestLapDisp.data.Text);
            // The racers ranked by the score of the race's leaderboard, which its button shows.
            FGUIGameModeInfoDisplay ranking = EndPanel.gameModeInfoDisplay;
            // Clicking the "Total Time" selector fills the leaderboard by that score; with one
            // racer it holds a single row.
            Click(ranking.scoreSelectorButtons.Single(b => FGUIButton.GetText(b) == "Total Time"));
            FGUIGameModeStatDisplay pilot = ranking.statsDisplay.Single();
            Assert.Equal(new[] { "1", DemoScript.PilotName, total }, new[] { pilot.rankLabel.Text, pilot.nameLabel.Text, pilot.valueLabel.Text });
            Assert.True(pilot.control.IsVisible);
            NoLabelReadsLabel();
        }

        [Fact]
        public void RotorRaceAiHelicopterTakesOffAndLeadsThePlayerThroughTheFirstGate()
        {
            BootAndLogIn();
            Play(Race, GameCatalogue.RotorRace);
            // The round has exactly one AI pilot, and it flies the helicopter.
            FGameModePlayer ai = GameMode.players.Single(p => p.player.isAi);
            Assert.Equal(GameCatalogue.Heli, ai.vehicle.name);

            // Its autopilot flies the track's waypoints, the first gate on the way.
            Until(() => ai.nextCheckpointId == 1, 45f);
            // Ahead through the first gate, the AI ranks first and the still local plane second.
            Until(() => ai.rank == 1 && Local.rank == 2, 1f);
        }

        [Fact]
        public void AGateCountsOnlyInOrderAndOnlyOnceTheRoundHasStarted()
        {
            BootAndLogIn();
            Choose(Race, Sprint);
            Until(() => AtStartPanel(Sprint));
            // Stilled on the start panel, since the round has not started and PressPlay is not
            // used yet.
            Hover();
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;

            FlyThrough(gates[0]);
            // Passing gate 0 before the round starts does not count: the next gate stays 0.
            Assert.Equal(0, Local.nextCheckpointId);

            PressPlay();
            FlyThrough(gates[1]);
            // Out of order, gate 1 is ignored and stays inactive.
            Assert.Equal(0, Local.nextCheckpointId);
            Assert.False(gates[1].isActive);
            FlyThrough(gates[0]);
            // Gate 0 in order counts: the next gate becomes 1 and gate 1 becomes active.
            Assert.Equal(1, Local.nextCheckpointId);
            Assert.True(gates[1].isActive);
        }

        [Fact]
        public void TheCircuitOpensTheTimedMarathonWhichFailsWhenItsTimeRunsOut()
        {
            BootAndLogIn();
            FGameModeLevelInfo marathon = FGameData.instance.scenarios[0].GetGameMode(Race).GetTrack(Marathon);
            // Race progress 1 means the Sprint is done, so the circuit is playable; its success
            // raises progress to 2 and opens the marathon.
            Played(RaceSave, 1);
            Play(Race, Circuit);
            FlyLaps(2);
            UntilEndScreen();
            Assert.Equal(2, Progress(RaceSave));
            Assert.True(marathon.IsAvailable());

            // After a success the right button goes to the next level.
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            Until(() => AtStartPanel(Marathon));
            PressPlay();
            FlyThrough(GameMode.checkpoints[0]);
            // Read after the first gate; the round is then awaited for that time plus 1 second
            // with the plane held still.
            float limit = GameController.timer.remainingTime;
            Assert.InRange(limit, 1f, MarathonTime * 2f);

            Until(() => EndPanel.actualStatus, limit + 1f);

            // Time running out ends the round with the timer at exactly 0, a failure, and the race
            // progress left at 2.
            Assert.Equal(0f, GameController.timer.remainingTime);
            Assert.Equal("Failure!", EndPanel.firstPanelTitle.Text);
            Assert.True(Local.hasFailedGM);
            Assert.Equal(2, Progress(RaceSave));
            UntilEndScreen();
            // After a failure there is no next-level button.
            Assert.False(EndPanel.rightButton.gameObject.activeSelf);

            // Back to the menu from the end panel: the menu's music plays again.
            Click(EndPanel.centralButton.GetComponent<dfControl>());
            Until(() => Application.loadedLevelName == GameHost.MenuScene);
            EngineLoop.RunFor(3f);
            Assert.True(FMusicController.instance.audio_source.isPlaying);
            Assert.Equal(Prefabs.MenuTrack, FMusicController.instance.audio_source.clip.name);
        }

        [Fact]
        public void EndPanelOffersTheLeaderboardARetryWithAFreshRoundShowingTheRecordAndTheNextLevel()
        {
            BootAndLogIn();
            Play(Race, Sprint);
            FlyLaps(2);
            UntilEndScreen();

            // The leaderboard is named after the mode and level, here "Race_Sprint".
            Click(EndPanel.scoreboardButton);
            FGUIScoreboardPanel board = Gui.scoreboardPanel;
            Assert.True(board.actualStatus);
            Assert.Equal("Race_Sprint", board.scoreboardName.Text);

            // The finished round's mode and time are kept before the retry, since GameMode and
            // Local will then point at the new round.
            FGameMode sprint = GameMode;
            string time = Local.GetScore("Total Time").GetFormatted();
            // The left button retries: the end panel closes at once and a new game mode instance
            // is loaded on the start panel.
            Click(EndPanel.leftButton.GetComponent<dfControl>());
            Assert.False(EndPanel.actualStatus);
            Until(() => AtStartPanel(Sprint) && GameMode != sprint);
            Assert.False(GameMode.gameStarted);
            Assert.Equal(0, Local.actualLap);
            // The start panel lists the scene's data and shows the board's record: the pilot's time.
            Assert.Equal(Scenario, PauseMenu.gameInfoTitle.Text);
            // Only non-null lines that are shown count, so exactly the "Size" and "Homes" lines
            // are listed, in that order.
            Assert.Equal(new[] { "Size", "Homes" }, PauseMenu.gameDataDisplayLines.Where(l => l != null && l.mainControl.IsVisible).Select(l => l.title.Text));
            // The record arrives after the panel opens, so it is awaited; it holds the pilot's
            // name and the time kept before the retry.
            Until(() => PauseMenu.globalRecord_disp.title.Text == DemoScript.PilotName, 10f);
            Assert.Equal(time, PauseMenu.globalRecord_disp.data.Text);
            NoLabelReadsLabel();

            PressPlay();
            FlyLaps(2);
            UntilEndScreen();
            // After the retried Sprint the right button loads the circuit in the same scene.
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            Until(() => AtStartPanel(Circuit));
            Assert.Equal("Race_Circuit", GameMode.name);
            Assert.Equal(Scenario, Application.loadedLevelName);
        }

        [Fact]
        public void ProgressOnlyRisesAndArcadeAndRealisticUnlockSeparately()
        {
            BootAndLogIn();
            FGameModeLevelInfo circuit = FGameData.instance.scenarios[0].GetGameMode(Race).GetTrack(Circuit);
            // Realistic physics, so Played below writes the bare key and the arcade key is left
            // alone.
            MainController.SetArcadePhysics(false);
            // Progress 3 stands above the 1 a Sprint success gives.
            Played(RaceSave, 3);

            Play(Race, Sprint);
            FlyLaps(2);
            UntilEndScreen();

            // The success does not lower the stored 3 to 1.
            Assert.Equal(3, FPlayerPrefs.GetInt(RaceSave, true));
            // The arcade key, never written, still reads 0.
            Assert.Equal(0, FPlayerPrefs.GetInt(RaceSave + MainController.arcadeModeSuffix, true));
            Assert.True(circuit.IsAvailable());
            MainController.SetArcadePhysics(true);
            // Under arcade physics the circuit reads the arcade progress of 0, so it is locked
            // again.
            Assert.False(circuit.IsAvailable());
        }

        [Fact]
        public void StartLocationPanelMovesThePlaneToTheChosenHomeAndARetryStartsThere()
        {
            BootAndLogIn();
            Play(GateRun, GateRun);
            FVehicleHome hangar = GameController.vehicleHomesController.GetVehicleHome(Hangar);
            FGUIStartLocationPanel panel = GameObject.Find("GameGUI/UI Root/StartLocationPanel").GetComponent<FGUIStartLocationPanel>();

            // The panel starts on the current home, the runway, with Go hidden until another home
            // is chosen.
            panel.ShowSubPanel();
            Assert.Equal(Runway, panel.actualHomeNameDisplay.Text);
            Assert.False(panel.goButton.IsVisible);
            Click(panel.nextButton);
            Assert.Equal(Hangar, panel.actualHomeNameDisplay.Text);
            Click(panel.goButton);

            // Go makes the hangar the player's home, moves the spawn point to its spawn position
            // and saves its name under the scenario and mode's key.
            Assert.Same(hangar, GameController.actualPlayerHome);
            Assert.Equal(hangar.spawnPosition.position, Vehicle.spawnTransform.position);
            Assert.Equal(Hangar, FPlayerPrefs.GetString(Scenario + "_GateRun_sp", true));
            Assert.False(panel.goButton.IsVisible);
            // The HUD comes back once the hangar's streaming area has loaded.
            Until(() => ButtonOf(Hud.gameGUIMainPanel, "PauseButton").AcceptsUserInput, 30f);

            Click(ButtonOf(Hud.gameGUIMainPanel, "PauseButton"));
            Click(ButtonOf(PauseMenu, "RetryButton"));
            Until(() => AtStartPanel(GateRun));
            Vector3 at = Vehicle.this_transform.position;
            // After a retry the vehicle starts at the hangar, its x and z equal to one decimal
            // place; height is not compared.
            Assert.Equal(hangar.spawnPosition.position.x, at.x, 1);
            Assert.Equal(hangar.spawnPosition.position.z, at.z, 1);
        }

        [Fact]
        public void StartLocationsListOnlyThePlanesHomesAndTheStripGoesRoundItsSlots()
        {
            BootAndLogIn();
            Play(GateRun, GateRun);
            FVehicleHomeLandingStrip hangar = (FVehicleHomeLandingStrip)GameController.vehicleHomesController.GetVehicleHome(Hangar);
            FGUIStartLocationPanel panel = GameObject.Find("GameGUI/UI Root/StartLocationPanel").GetComponent<FGUIStartLocationPanel>();
            FGameGUIControllerRC_plane hud = (FGameGUIControllerRC_plane)Hud;
            panel.ShowSubPanel();

            // Next goes round the plane's homes in a fixed order, runway, hangar, carrier, farm
            // strip, and back to the runway; the fifth click lands on the hangar again.
            Click(panel.nextButton);
            Assert.Equal(Hangar, panel.actualHomeNameDisplay.Text);
            Click(panel.nextButton);
            Assert.Equal(Carrier, panel.actualHomeNameDisplay.Text);
            Click(panel.nextButton);
            Assert.Equal(FarmStrip, panel.actualHomeNameDisplay.Text);
            Click(panel.nextButton);
            Assert.Equal(Runway, panel.actualHomeNameDisplay.Text);
            Click(panel.nextButton);
            Click(panel.goButton);

            // The hangar strip has two spawn slots: each call moves to the next slot and wraps,
            // giving slot 0, 1 and 0.
            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[0].position.position, Vehicle.spawnTransform.position);
            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[1].position.position, Vehicle.spawnTransform.position);
            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[0].position.position, Vehicle.spawnTransform.position);
        }

        [Fact]
        public void CoinRodeoChimesAndAddsEachCoinsScoreOnceAndARetryPlaysAFreshRound()
        {
            BootAndLogIn();
            Play(Rodeo, GameCatalogue.RodeoLevel);
            FGameMode_CoinRodeo_coin[] coins = ((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins;
            FCheckPointSoundCreator chime = ((FGameMode_CoinRodeo_rcp3)GameMode).coinSoundCreator;

            FlyThrough(coins[0]);
            // The first coin adds 500; a second pass through it adds nothing.
            Assert.Equal(500f, Score("Score"));
            Assert.True(chime.emitter.audioSource.isPlaying);
            // The chime plays the clip of the coin's index: clip 0 for coin 0, clip 1 for coin 1.
            Assert.Same(chime.soundSpans[0].clip, chime.emitter.audioSource.clip);
            FlyThrough(coins[0]);
            Assert.Equal(500f, Score("Score"));
            FlyThrough(coins[1]);
            // The second coin brings the score from 500 to 1200, so it is worth 700; the HUD shows
            // "1200".
            Assert.Equal(1200f, Score("Score"));
            Assert.Same(chime.soundSpans[1].clip, chime.emitter.audioSource.clip);
            Assert.Equal("1200", Hud.scoreDisplay.textDisplay.Text);

            Click(ButtonOf(Hud.gameGUIMainPanel, "PauseButton"));
            Click(ButtonOf(PauseMenu, "RetryButton"));
            // !coins[0] uses Unity's overloaded bool for objects, true once the old round's coin
            // has been destroyed; the new round's coins are then read again from the new mode.
            Until(() => AtStartPanel(GameCatalogue.RodeoLevel) && !coins[0]);
            PressPlay();
            // The retry starts the score again from 0.
            Assert.Equal(0f, Score("Score"));
            FlyThrough(((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins[0]);
            Assert.Equal(500f, Score("Score"));

            // Flying low and fast adds to the score.
            FlyTo(new Vector3(0f, 30f, 0f));
            Vehicle.this_rigidbody.velocity = new Vector3(0f, 0f, 100f);
            EngineLoop.RunFor(2f);
            Assert.False(GameMode.gameEnded);
            Assert.True(Score("Score") > 500f, "score " + Score("Score"));
        }

        [Fact]
        public void RodeoRoundEndCompletesItAndTheScoreAchievementAndSubmitsIt()
        {
            BootAndLogIn();
            Play(Rodeo, GameCatalogue.RodeoLevel);
            FlyThrough(((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins[0]);
            FlyThrough(((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins[1]);

            // The round is left to end by itself within 15 seconds after two coins.
            Until(() => GameMode.gameEnded, 15f);

            Completed(GameCatalogue.RodeoPrefab);
            FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;
            // The achievement for this score is completed and reported to the account; the other
            // two named achievements are not, ach_rodeo200k reading an empty status.
            Assert.Equal("1/1", account.GetAchievementStatus("ach_rodeo1k", ""));
            Assert.True(FAchievement.instance.GetAchievement("ach_rodeo1k").completed);
            Assert.Equal("", account.GetAchievementStatus("ach_rodeo200k", ""));
            Assert.False(FAchievement.instance.GetAchievement("ach_coins100").completed);
        }

        [Fact]
        public void ARaceThatResetsItsCoinsEachLapLetsThemBeCollectedAgainAndKeepsItsOwnProgress()
        {
            BootAndLogIn();
            Play(CoinRace, CoinRace);
            FCoin coin = GameMode.coins.Single();
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;
            dfLabel display = Hud.coinDisplay.display;
            // The HUD counts coins taken against coins in the lap, "0/1" at the start.
            Assert.Equal("0/1", display.Text);

            FlyThrough(gates[0]);
            FlyThrough(coin);
            // The second pass is ignored: still "1/1", the coin hidden.
            FlyThrough(coin);
            Assert.Equal("1/1", display.Text);
            Assert.False(coin.gameObject.activeSelf);
            FlyThrough(gates[1]);

            // Completing a lap brings the coin back and the count to "0/1", so it can be taken
            // again.
            Assert.Equal(1, Local.actualLap);
            Assert.True(coin.gameObject.activeSelf);
            Assert.Equal("0/1", display.Text);
            FlyThrough(coin);
            Assert.Equal("1/1", display.Text);

            FlyLaps(1);
            UntilEndScreen();
            // The coin race keeps its own progress key; the race progress stays 0.
            Assert.Equal(1, Progress(GameCatalogue.CoinRacePrefab));
            Assert.Equal(0, Progress(RaceSave));
        }

        [Fact]
        public void DeathMatchFromTheMultiplayerMenuShowsTheFireTipItsGunAndLockedMissileShootDownItsIRGunWorksTheStereoAndTheKillLimitWins()
        {
            BootAndLogIn();
            // Multiplayer, so the duel loads through the multiplayer menu; both opponents are
            // added on the start panel before Play.
            Choose(Duel, GameCatalogue.DuelLevel, true);
            Until(() => AtStartPanel(GameCatalogue.DuelLevel));
            FPlayer red = Opponent("Red Baron");
            FPlayer green = Opponent("Green Hornet");
            PressPlay();
            Assert.Equal(Hangar, red.actualVehicle.home.name);
            GameObject tip = FGUITipController.GetTip(DoubleTapFire).tips[0].objects[0];
            Assert.True(tip.activeSelf && tip.GetComponent<dfLabel>().IsVisible);
            Assert.StartsWith("Double tap", tip.GetComponent<dfLabel>().Text);
            // Showing the double-tap fire tip sets the "DTF_tip" preference to 1.
            Assert.Equal(1, FPlayerPrefs.GetInt("DTF_tip", true));

            // The gun the mode fits in the nose bay, fired on the addon trigger at the red plane ahead
            // (its engine on, as in flight): a shell a press, with the gun's sound and flash, three in
            // a clip, then the clip reloads; each does a shell's damage, not a crash's; below half
            // health the plane smokes; the fourth shoots it down.
            FWeaponBase gun = Assert.IsType<FVehicleAddonWeapon>(Vehicle.addonController.currentAddon).weapon;
            // Both planes at 300 height facing +z, the red one 60 units straight ahead of the
            // local plane.
            Hold(Vehicle, new Vector3(0f, 300f, 0f));
            Hold(red.actualVehicle, new Vector3(0f, 300f, 60f));
            red.actualVehicle.ToggleVehicleOn(true);
            // The HUD shows the gun, its ammo from the first shell on, one less a shell; its button is
            // the addon trigger.
            Assert.True(Hud.addonDisplay.control.IsVisible);
            // The ammo reads "---" until the first shell is fired.
            Assert.Equal("---", Hud.addonDisplay.label.Text);
            // Of all addon managers, exactly one has its trigger button active in the hierarchy;
            // that is the one clicked.
            Click(Hud.addonManagers.Select(m => m.addonTriggerButton.GetComponent<dfControl>()).Single(b => b.gameObject.activeInHierarchy));
            EngineLoop.RunFor(0.05f);
            // Three in a clip, so after the first shell the HUD reads "2".
            Assert.Equal("2", Hud.addonDisplay.label.Text);
            AudioSource gunSound = gun.soundController.soundEmitter.audioSource;
            Assert.True(gunSound.isPlaying);
            Assert.Equal(Prefabs.GunFireSound, gunSound.clip.name);
            Assert.True(gun.muzzleEffect.particleSys.particleCount > 0);
            EngineLoop.RunFor(0.35f);
            // 0.35 seconds later the shell has reached the red plane: its health is down by one
            // shell's damage.
            Assert.Equal(red.actualVehicle.maxHealth - Prefabs.ShellDamage, red.actualVehicle.actualHealth);
            ParticleEmitter smoke = red.actualVehicle.damageEffect.emitter;
            Press(InputId.AddonTrigger);
            Assert.Equal("1", Hud.addonDisplay.label.Text);
            Assert.Equal(0, smoke.particleCount);
            Press(InputId.AddonTrigger);
            Assert.True(smoke.particleCount > 0);
            // The fourth shot waits for the clip to reload after the third.
            Until(() => !gun.reloading, 3f);
            Press(InputId.AddonTrigger);
            // The kill goes to the local pilot and the death to the red one; one kill does not end
            // the round.
            Assert.Equal(1f, Score("Kills"));
            Assert.Equal(1f, GameMode.GetGMPlayer(red).GetScore("Deaths").value);
            Assert.False(GameMode.gameEnded);
            EngineLoop.RunFor(7.5f);
            // 7.5 seconds on, the fire tip has gone.
            Assert.False(tip.activeSelf);

            // The addon cycle picks the missiles under the wing (the switch's sound plays): fired with
            // nothing ahead, a missile flies on to the ground and explodes there.
            Assert.Null(Rig.GuiSound("WeaponSwitch"));
            Press(InputId.MainAddonCycle);
            Assert.NotNull(Rig.GuiSound("WeaponSwitch"));
            FWeaponBase launcher = ((FVehicleAddonWeapon)Vehicle.addonController.currentAddon).weapon;
            Assert.Equal(FWeaponBase.Type.MissileLauncher, launcher.type);
            // Euler x of 45 pitches the nose 45 degrees down; from 300 height the missile meets
            // the ground about 300 units ahead, hence an explosion near y 0 and z between 250 and
            // 350.
            Vehicle.this_transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            Press(InputId.AddonTrigger);
            Assert.Null(launcher.Target);
            FExplosion explosion = null;
            // The assignment inside the condition keeps the explosion found when the wait ends.
            Until(() => (explosion = UnityEngine.Object.FindObjectOfType<FExplosion>()) != null, 3f);
            Assert.InRange(explosion.transform.position.y, -1f, 1f);
            Assert.InRange(explosion.transform.position.z, 250f, 350f);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == Prefabs.ExplosionSound);

            // Next the IR gun: its beam switches the stereo by the hangar on, and damages the green plane.
            Press(InputId.MainAddonCycle);
            FIRWeapon ir = Assert.IsType<FIRWeapon>(((FVehicleAddonWeapon)Vehicle.addonController.currentAddon).weapon);
            FStereo stereo = GameObject.Find(GameSceneBuilder.Stereo).GetComponent<FStereo>();
            Assert.False(stereo.aSource.isPlaying);
            // 100 units behind the stereo along z and 3 to its side, facing +z towards it.
            Hold(Vehicle, stereo.transform.position + new Vector3(-3f, 0f, -100f));
            Press(InputId.AddonTrigger);
            Assert.True(stereo.on && stereo.aSource.isPlaying);
            // The green plane 3 units to the side and 100 ahead, on the IR gun's line.
            Hold(green.actualVehicle, new Vector3(203f, 300f, 100f));
            Hold(Vehicle, new Vector3(200f, 300f, 0f));
            Press(InputId.AddonTrigger);
            Assert.Equal(green.actualVehicle.maxHealth - Prefabs.IRDamage, green.actualVehicle.actualHealth);

            // Round to the missiles again: held some way ahead, off the launcher's line, the green plane
            // is locked on, its marker shows the lock, and a missile homes on it and shoots it down.
            Press(InputId.MainAddonCycle);
            Press(InputId.MainAddonCycle);
            Assert.Same(launcher, ((FVehicleAddonWeapon)Vehicle.addonController.currentAddon).weapon);
            // Placed 80 units to the side and 1000 ahead, off the launcher's line, which still
            // locks on it.
            Hold(green.actualVehicle, new Vector3(80f, 300f, 1000f));
            FTarget greenTarget = green.actualVehicle.GetComponent<FTarget>();
            Until(() => launcher.Target == greenTarget, 3f);
            // The marker is the one for the green plane in the pointer under the addon at index 2.
            FWeaponPointerTarget marker = Vehicle.addonController.addons[2].GetComponentInChildren<FWeaponPointer>().GetGraphicsForTarget(greenTarget);
            Assert.Equal(FWeaponPointerTargetStatus.Locked, marker.currentStatus);
            Assert.True(marker.transform.Find("Locked").gameObject.activeSelf);
            Press(InputId.AddonTrigger);
            // The second kill reaches the kill limit and ends the round as a success, with no
            // deaths.
            Until(() => Score("Kills") == 2f, 5f);
            Assert.Equal(0f, Score("Deaths"));
            Completed(GameCatalogue.DuelPrefab);
            UntilEndScreen();
        }

        [Fact]
        public void DeathMatchCrashCountsADeathButNoKillAndTheDeathLimitLoses()
        {
            BootAndLogIn();
            Choose(Duel, GameCatalogue.DuelLevel, true);
            PressPlay();
            dfControl resetButton = ButtonOf(Hud.gameGUIMainPanel, "ResetButton");

            // A reset counts as a death for the pilot and no kill for anyone; one death does not
            // end the round.
            Click(resetButton);
            Assert.Equal(1f, Score("Deaths"));
            Assert.Equal(0f, Score("Kills"));
            Assert.False(EndPanel.actualStatus);

            // The second reset must come after the vehicle is back with health and the HUD shown.
            Until(() => Vehicle.actualHealth > 0f && Hud.gameGUIStatus, 10f);
            Hover();
            Click(resetButton);
            // The second death reaches the limit and the round fails.
            Assert.Equal(2f, Score("Deaths"));
            Assert.True(Local.hasFailedGM);
            Assert.Equal("Failure!", EndPanel.firstPanelTitle.Text);
        }

        [Fact]
        public void FormationFlightGivesTheFormationBadgeToAPilotFlyingCloseLongEnough()
        {
            BootAndLogIn();
            Choose(GameCatalogue.Formation, GameCatalogue.Formation, true);
            Until(() => AtStartPanel(GameCatalogue.Formation));
            FPlayer wingman = Opponent("Wingman");
            PressPlay();
            // The first step's achievement is read from the mode before the planes are placed.
            FAchievementBase badge = ((FGameMode_FreeFlightMultiplayer_rcp3)GameMode).formationStep1Achievement[0];
            Vector3 at = new Vector3(0f, 300f, 500f);
            Hold(Vehicle, at);

            // The wingman 10 units beside the local plane for 10 seconds, then 100 units away for
            // 1 second: not enough for the badge.
            Hold(wingman.actualVehicle, at + new Vector3(10f, 0f, 0f));
            EngineLoop.RunFor(10f);
            Hold(wingman.actualVehicle, at + new Vector3(100f, 0f, 0f));
            EngineLoop.RunFor(1f);
            Assert.False(badge.completed);
            Hold(wingman.actualVehicle, at + new Vector3(10f, 0f, 0f));
            // 16 seconds close again complete it and report ach_formation2 as "1/1".
            EngineLoop.RunFor(16f);
            Assert.True(badge.completed);
            Assert.Equal("1/1", FAccountsManager.sharedManager.CurrentAccount.GetAchievementStatus("ach_formation2", ""));
        }

        [Fact]
        public void FirstLessonTeachesEachStickThenTheClimbAndOpensTheNextLessonAndTheGlider()
        {
            BootAndLogIn();
            FGameModeLevelInfo lesson2 = FGameData.instance.scenarios[0].GetGameMode(School).GetTrack(GameCatalogue.Lesson2);
            FVehicleInfo glider = FGameData.instance.GetVehicle(GameCatalogue.Glider);
            Assert.False(lesson2.IsAvailable());
            Assert.False(glider.IsAvailable());
            // Choose only: the lesson starts itself, with no start panel and no Play.
            Choose(School, GameCatalogue.Lesson1);
            Until(() => GameMode.gameStarted);
            Assert.False(PauseMenu.actualStatus);
            // The plane is held kinematic while the controls are taught.
            Assert.True(Vehicle.this_rigidbody.isKinematic);
            UntilBubble("Welcome Pilot");

            Accept("Pitch");
            Sweep(InputId.Pitch);
            Accept("Roll");
            Sweep(InputId.Bank);
            Accept("Yaw");
            Sweep(InputId.Yaw);
            Accept("Throttle");
            // The second wait lets the throttle lesson come up before the throttle is pushed.
            EngineLoop.RunFor(1f);
            Stick(InputId.Throttle, 1f);
            UntilBubble("landing gear steering");
            Sweep(InputId.Yaw);
            UntilBubble("turn off the engine");
            Stick(InputId.Throttle, -1f);
            Accept("Status Bar");
            Accept("Top Right");

            // Released from being held only after the status-bar and top-right steps.
            Until(() => !Vehicle.this_rigidbody.isKinematic);
            UntilBubble("drop the right stick down to take off");
            FlyTo(new Vector3(0f, 450f, 0f));
            Accept("Speed and Height");
            Stick(InputId.Bank, 1f);
            UntilBubble("tight turn");
            Stick(InputId.Pitch, -1f);
            UntilBubble("towards the right");
            Stick(InputId.Bank, -1f);
            Stick(InputId.Pitch, 0f);
            Stick(InputId.Bank, 0f);
            // The last window's title depends on the physics mode.
            Accept(MainController.arcadePhysics ? "Physics Mode" : "Difficulty Mode");
            Assert.False(GameMode.gameEnded);

            Until(() => EndPanel.actualStatus, 10f);
            Completed(SchoolSave);
            Assert.True(lesson2.IsAvailable());
            Assert.True(glider.IsAvailable());
        }

        [Fact]
        public void SecondLessonGoesFromCheckpointToCheckpointToTheLandingAtTheHangar()
        {
            BootAndLogIn();
            // School progress 1 is what makes lesson 2 available.
            Played(SchoolSave, 1);
            Choose(School, GameCatalogue.Lesson2);
            Until(() => GameMode.gameStarted);
            FGameMode_Tutorial2_rcp lesson = (FGameMode_Tutorial2_rcp)GameMode;
            GameObject[] checkpoints = lesson.tutorial_checkpoints;
            FGUI_GameGUIPanel panel = (FGUI_GameGUIPanel)Hud.gameGUIMainPanel;
            // The bottom centre panel stays hidden until the control-rates step.
            Assert.False(panel.bottomCenter.IsVisible);

            Accept("Lesson 2");
            Accept("Take Off");
            UntilBubble("Lower the throttle");
            Stick(InputId.Throttle, -1f);
            Until(() => !Vehicle.this_rigidbody.isKinematic);
            Assert.True(checkpoints[0].activeSelf);
            Assert.False(checkpoints[1].activeSelf);

            FlyTo(checkpoints[0].transform.position);
            UntilBubble("switch control rates");
            Assert.True(panel.bottomCenter.IsVisible);
            // The rates button sits on the trim interface; it is clicked twice.
            dfControl rates = ButtonOf(FindTrims(), "InputRateButton");
            Click(rates);
            Click(rates);
            UntilBubble("customize your control rates");
            Until(() => checkpoints[1].activeSelf, 10f);
            Assert.Same(checkpoints[1], GameController.actualTarget);
            // The loop variable is captured by the conditions, but each Until runs within its own
            // pass, so each one reads that pass's i.
            for (int i = 1; i < 6; i++)
            {
                Until(() => checkpoints[i].activeSelf, 5f);
                FlyTo(checkpoints[i].transform.position);
            }
            Until(() => checkpoints[6].activeSelf, 5f);
            UntilBubble("approach path");
            FlyTo(checkpoints[6].transform.position);
            UntilBubble("slow down you descent");
            Assert.False(GameMode.gameEnded);

            // Landing at the hangar after the last checkpoint ends the lesson with progress 2 and
            // opens lesson 3.
            LandAt(Hangar);
            Accept("Congratulations !");
            Until(() => EndPanel.actualStatus);
            Assert.Equal(2, Progress(SchoolSave));
            Assert.True(FGameData.instance.scenarios[0].GetGameMode(School).GetTrack(GameCatalogue.Lesson3).IsAvailable());
        }

        static Component FindTrims()
        {
            // Returns the first trim interface controller in the scene, or null if there is none.
            return UnityEngine.Object.FindObjectOfType<FGUITrimInterfaceController>();
        }

        [Fact]
        public void ThirdLessonEndsAtItsLastGateAndAfterTheLastLessonTheEndPanelLeadsToTheMenu()
        {
            BootAndLogIn();
            // Progress 2 opens lesson 3; its success raises progress to 3.
            Played(SchoolSave, 2);
            Play(School, GameCatalogue.Lesson3);
            TouchJoystickArea right = Hud.controlModeHandler.rightStick;
            // In this lesson the right stick's vertical axis is locked.
            Assert.True(right.lockY);

            FlyThrough(GameMode.checkpoints[0]);
            UntilBubble("To control Yaw");
            FlyThrough(GameMode.checkpoints[1]);
            Assert.False(GameMode.gameEnded);
            FlyThrough(GameMode.checkpoints[2]);

            // The lesson ends at its third gate, and its end panel's right button, "THE END",
            // leads back to the menu.
            Completed(SchoolSave, 3);
            UntilEndScreen();
            Assert.Equal("THE END", EndPanel.rightButton.Text);
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            Until(() => Application.loadedLevelName == GameHost.MenuScene);
        }

        [Fact]
        public void AirbusTakesTheLandingStripsInOrderAndAddsTimeAtEach()
        {
            BootAndLogIn();
            Play(GameCatalogue.Airbus, GameCatalogue.Airbus);
            // The first target strip is the hangar.
            Assert.Same(Home(Hangar).gameObject, GameController.actualTarget);
            // The target strip's sign shows its marks, which stand on the strip.
            Func<string, bool> marked = strip =>
            {
                // Each strip's sign has marks that must stand on the strip within 0.01 units;
                // whether they are active says whether the strip is the target.
                GameObject marks = Home(strip).GetComponent<FVehicleHomeLandingStrip>().airstripSign.targetModeObjects[0];
                Assert.True((marks.transform.position - Home(strip).position).magnitude < 0.01f, strip + " marks at " + marks.transform.position);
                return marks.activeSelf;
            };
            Assert.True(marked(Hangar));
            Assert.False(marked(FarmStrip));

            // Landing at a strip that is not the target does not change the target.
            LandAt(FarmStrip);
            Assert.Same(Home(Hangar).gameObject, GameController.actualTarget);
            float remaining = GameController.timer.remainingTime;
            LandAt(Hangar);
            Assert.Same(Home(FarmStrip).gameObject, GameController.actualTarget);
            Assert.True(marked(FarmStrip) && !marked(Hangar));
            // The time left rises by close to 60 seconds at the target strip; the clock keeps
            // running during LandAt, so the rise is just under 60, hence the 59 to 60 range.
            Assert.InRange(GameController.timer.remainingTime - remaining, 59f, 60f);
            Assert.Equal("Great! Now head to the next air strip", Hud.comicBubble.messageLabel.Text);
            Assert.False(GameMode.gameEnded);

            // Landing at the farm strip, now the target, completes the round.
            LandAt(FarmStrip);
            Completed(GameCatalogue.AirbusPrefab);
            Assert.True(Score("Total Time") > 0f);
        }

        [Fact]
        public void CarrierOpsStartsOnTheCatapultWhichLaunchesAtFullThrottleAndTheCablesStopTheLandingPlaneOnTheDeck()
        {
            BootAndLogIn();
            Choose(GameCatalogue.CarrierOps, GameCatalogue.CarrierOps, realistic: true);
            // Play is clicked directly, not through PressPlay, so the plane is not stilled on the
            // catapult.
            Click(PauseMenu.playButton);
            Until(() => GameMode.gameStarted);
            FVehicleHomeLandingStrip_Carrier carrier = Home(Carrier).GetComponent<FVehicleHomeLandingStrip_Carrier>();
            FCarrierHookCable cables = carrier.GetComponentInChildren<FCarrierHookCable>();
            FPlaneHook hook = Vehicle.GetComponentInChildren<FPlaneHook>();
            Rigidbody body = Vehicle.this_rigidbody;
            Vector3 catapult = carrier.catapultPosition.position;
            // The bow is the carrier's z plus half the deck's length; the stern is a whole deck
            // length behind it.
            float bow = carrier.transform.position.z + GameSceneBuilder.DeckLength * 0.5f;
            Assert.IsType<FGameMode_CarrierOps>(GameMode);

            // Held on the catapult while the motor idles; full throttle launches it off the bow.
            Flight.Throttle(0f);
            EngineLoop.RunFor(1f);
            Assert.True(body.isKinematic);
            Assert.Equal(catapult, Vehicle.spawnTransform.position);
            // It leaves the bow at about the trainer's flying speed and climbs with the elevator.
            Flight.ArmAndThrottle(1f);
            Flight.Sticks.SetInput(InputId.Pitch, -0.5f);
            // Negative pitch is up elevator; the plane must pass the bow above the deck at 80 to
            // 120 units per second along z.
            Until(() => Vehicle.this_transform.position.z > bow, 5f);
            Assert.False(body.isKinematic);
            Assert.True(Vehicle.this_transform.position.y > GameSceneBuilder.DeckHeight && body.velocity.z > 80f && body.velocity.z < 120f, "at " + Vehicle.this_transform.position + " " + body.velocity);
            Until(() => Vehicle.this_transform.position.y > GameSceneBuilder.DeckHeight + 10f, 3f);
            Flight.Sticks.SetInput(InputId.Pitch, 0f);

            // Back on the approach, low over the stern with the motor idle: it lands with its own
            // speed, its hook catches the cables and they stop it on the deck.
            Flight.Throttle(0f);
            Vehicle.this_transform.rotation = Quaternion.identity;
            // Put 4 units above the carrier and 20 units inside the stern, then given 80 forward
            // and 5 down.
            Vehicle.this_transform.position = carrier.transform.position + new Vector3(0f, 4f, 20f - GameSceneBuilder.DeckLength * 0.5f);
            body.position = Vehicle.this_transform.position;
            body.velocity = new Vector3(0f, -5f, 80f);
            body.angularVelocity = Vector3.zero;
            // The wires' resting positions are kept to show they move while holding the plane and
            // go back after.
            Vector3[] wires = cables.wireHookPos.Select(w => w.position).ToArray();
            Until(() => hook.hooked && cables.hooked, 5f);
            // A wire follows the hook while it holds the plane, and goes back to its start after.
            Until(() => cables.wireHookPos.Any(w => (w.position - hook.hookPos.position).magnitude < 0.5f), 1f);
            Until(() => !hook.hooked, 5f);
            EngineLoop.RunFor(1f);
            // 1 second after the hook lets go the wires are still away from rest; 3 seconds later
            // they are back.
            Assert.NotEqual(wires, cables.wireHookPos.Select(w => w.position).ToArray());
            EngineLoop.RunFor(3f);
            Assert.Equal(wires, cables.wireHookPos.Select(w => w.position).ToArray());
            Assert.True(Vehicle.thisRigidbodyVelocityMagnitude < 0.5f && Vehicle.active);
            Assert.True(Vehicle.GetComponentsInChildren<WheelCollider>().All(w => w.isGrounded));
            Assert.InRange(Vehicle.spawnTransform.position.y - GameSceneBuilder.DeckHeight, -0.1f, 0.1f);
            // Stopped on the deck at rest, wheels grounded, between the stern and the carrier's
            // centre.
            Assert.InRange(Vehicle.this_transform.position.z, bow - GameSceneBuilder.DeckLength, carrier.transform.position.z);
        }

        [Fact]
        public void RoadRunnerScoresLowFastFlightOverTheRoadAndEndsOnceOffItTooLong()
        {
            BootAndLogIn();
            Play(GameCatalogue.RoadRunner, GameCatalogue.RoadRunner);
            FGameMode_RoadRunner_rcp3 run = (FGameMode_RoadRunner_rcp3)GameMode;

            // 2000 units back along the road's line, 30 units up, at 20 units per second: too slow
            // for the run to begin.
            FlyTo(GameSceneBuilder.RoadPosition + new Vector3(0f, 30f, -2000f));
            Vehicle.this_rigidbody.velocity = new Vector3(0f, 0f, 20f);
            EngineLoop.RunFor(1f);
            Assert.False(run.firstRoadEntrance);

            // At 100 units per second over the road the run begins and the score rises.
            Vehicle.this_rigidbody.velocity = new Vector3(0f, 0f, 100f);
            EngineLoop.RunFor(2f);
            Assert.True(run.onRoad);
            Assert.Equal("The Run has Begun !", Hud.comicBubble.messageLabel.Text);
            Assert.True(Score("Score") > 0f);

            // Taken off the road at the same speed and height: the run is off, the score holds,
            // and the round ends within 6 seconds.
            FlyTo(new Vector3(0f, 30f, 0f));
            Vehicle.this_rigidbody.velocity = new Vector3(0f, 0f, 100f);
            EngineLoop.RunFor(1f);
            Assert.False(run.onRoad);
            Assert.StartsWith("Get back over a road !", Hud.comicBubble.messageLabel.Text);
            float score = Score("Score");
            EngineLoop.RunFor(1f);
            Assert.Equal(score, Score("Score"));
            Assert.False(GameMode.gameEnded);

            Until(() => EndPanel.actualStatus, 6f);
            Completed(GameCatalogue.RoadRunnerPrefab);
        }

        [Fact]
        public void CargoBriefingStartsTheRoundAndTheCrateLoadedInTheCollectZoneAndDroppedOnTheDropZoneCompletesIt()
        {
            BootAndLogIn();
            // Realistic physics, single player, the catalogue's default vehicle.
            Choose(GameCatalogue.Cargo, GameCatalogue.Cargo, false, GameCatalogue.Vehicle, true);
            // Its briefing on the start panel: the last page's Next starts the round.
            Until(() => AtStartPanel(GameCatalogue.Cargo));
            FGUIMissionPanel briefing = PauseMenu.missionPanel;
            // Two Next clicks go through the briefing; the last one closes the panel and starts
            // the round.
            Click(briefing.nextButton);
            Click(briefing.nextButton);
            Assert.False(PauseMenu.actualStatus);
            Until(() => GameMode.gameStarted);
            Assert.True(Hud.gameModeHasMap);
            VehicleCargoBay bay = Assert.IsType<VehicleCargoBay>(Vehicle.addonController.currentAddon);
            CargoDropZone drop = GameMode.GetComponentInChildren<CargoDropZone>();
            CargoCollectZone collect = GameMode.GetComponentInChildren<CargoCollectZone>();

            // Flown from the runway: it taxis on into the collect zone, slowing with the throttle
            // off, while the bay loads the crate.
            Flight.ArmAndThrottle(0.35f);
            Until(() => Vehicle.this_transform.position.z > collect.transform.position.z - 250f);
            Flight.Throttle(0f);
            Until(() => bay.actualCargo.Count == 1, 10f);
            Assert.True(bay.bayDoorStatus);
            // Off the ground with the bay, a little up elevator held from the start of the run, and
            // climbing north to the field.
            Sticks.SetInput(InputId.Pitch, -0.1f);
            Flight.Throttle(1f);
            Until(() => Vehicle.this_transform.position.z > drop.transform.position.z - 400f);
            Assert.True(Vehicle.this_transform.position.y > 50f, "at " + Vehicle.this_transform.position);
            Assert.False(bay.bayDoorStatus);
            // With the bay door shut, the trigger drops nothing; the crate stays and the bubble
            // explains what to do.
            Press(InputId.AddonTrigger);
            Assert.Single(bay.actualCargo);
            Assert.Equal("Toggle Aim mode to open cargo bay", Hud.comicBubble.messageLabel.Text);

            // The HUD's aim mode button for the bay.
            Click(Hud.addonManagers.Select(m => m.aimModeButton.GetComponent<dfControl>()).Single(b => b.gameObject.activeInHierarchy));
            EngineLoop.RunFor(0.2f);
            Assert.True(bay.bayDoorStatus);
            // The crate is dropped 60 units before the drop zone and falls on into it.
            Until(() => Vehicle.this_transform.position.z > drop.transform.position.z - 60f);
            Press(InputId.AddonTrigger);
            Assert.Empty(bay.actualCargo);
            Until(() => drop.receivedCargo == 1, 2f);
            Assert.NotNull(Rig.GuiSound("DeliverySuccess"));
            Completed(GameCatalogue.CargoPrefab);
            Assert.True(Score("Total Time") > 0f);
        }

        [Fact]
        public void RocketLaunchBriefingLeadsToTheLaunchAndThePayloadFlownHomePlaysTheEnding()
        {
            BootAndLogIn();
            Choose(GameCatalogue.RocketLaunch, GameCatalogue.RocketLaunch, false, GameCatalogue.Heli);
            Until(() => AtStartPanel(GameCatalogue.RocketLaunch));
            FGameModeMissionRocketLaunch mission = (FGameModeMissionRocketLaunch)GameMode;
            FGUIMissionPanel briefing = PauseMenu.missionPanel;
            Assert.True(briefing.actualStatus);
            // The first page's title is the mode's name followed by a line break and a space.
            Assert.Equal(GameCatalogue.RocketLaunch + "\n ", briefing.actualPage.transform.Find("Title").GetComponent<dfLabel>().Text);
            Click(briefing.nextButton);
            Assert.Equal(1, briefing.actualPageId);
            Click(briefing.nextButton);

            // The launch view: the cinematic camera on the rocket, the launch button on the mission panel.
            Assert.False(PauseMenu.actualStatus);
            Assert.False(briefing.GetComponent<dfPanel>().IsVisible);
            // After the briefing the cinematic camera shows the rocket, and the launch button sits
            // on the mission GUI panel.
            Assert.Same(GameController.cameraController.cinematicCamera, GameController.cameraController.actualCamera);
            Assert.Same(Hud.missionGUIMainPanel.transform, mission.launchButton.transform.parent);
            Assert.False(GameMode.gameStarted);
            Click(mission.launchButton);
            Until(() => GameMode.gameStarted, 5f);
            // Launching starts the round and leaves the cinematic camera.
            Assert.NotSame(GameController.cameraController.cinematicCamera, GameController.cameraController.actualCamera);

            VehicleCargoBay bay = Assert.IsType<VehicleCargoBay>(Vehicle.addonController.currentAddon);
            GameObject property = mission.transform.Find("ShooterProperty").gameObject;
            // 100 units above the payload, where the bay loads it within the load time plus a
            // second.
            FlyTo(mission.payloadTarget.position + new Vector3(0f, 100f, 0f));
            Until(() => bay.actualCargo.Count == 1, Prefabs.CargoLoadTime + 1f);
            Assert.True(property.activeSelf);

            FlyTo(property.transform.position + new Vector3(0f, 100f, 0f));
            Until(() => Hud.comicBubble.bubbleVisible && Hud.comicBubble.messageLabel.Text == "OUT of my property !!!", 5f);
            Until(() => mission.heliExplosion.activeSelf, 30f);
            Assert.True(mission.heliExplosion.GetComponent<AudioSource>().isPlaying);
            Until(() => EndPanel.actualStatus, 30f);
        }

        [Fact]
        public void PauseMenuPausesResumesRetriesAndReturnsToTheMenu()
        {
            BootAndLogIn();
            Play(FreeFlight, Morning);
            dfControl pauseButton = ButtonOf(Hud.gameGUIMainPanel, "PauseButton");

            Click(pauseButton);
            // Pausing sets time scale to 0, so a second of engine loop leaves the timer's elapsed
            // time unchanged.
            Assert.True(GameController.gamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(PauseMenu.actualStatus);
            Assert.Equal("Resume", PauseMenu.playButton_label.Text);
            float elapsed = GameController.timer.elapsedTime;
            EngineLoop.RunFor(1f);
            Assert.Equal(elapsed, GameController.timer.elapsedTime);

            Click(PauseMenu.playButton);
            Assert.False(GameController.gamePaused);
            // Resume restores time scale 1 and the timer moves on.
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PauseMenu.actualStatus);
            EngineLoop.RunFor(0.5f);
            Assert.True(GameController.timer.elapsedTime > elapsed);

            Click(pauseButton);
            // Retry from the pause menu restores time scale 1 and brings back the start panel with
            // the timer at 0.
            Click(ButtonOf(PauseMenu, "RetryButton"));
            Assert.Equal(1f, Time.timeScale);
            Until(() => AtStartPanel(Morning));
            Assert.False(GameMode.gameStarted);
            Assert.Equal(0f, GameController.timer.elapsedTime);

            Click(ButtonOf(PauseMenu, "MainMenuButton"));
            // The main menu button asks first; accepting loads the menu and leaves no game mode.
            Click(Gui.acceptWindow.acceptButton);
            Until(() => Application.loadedLevelName == GameHost.MenuScene);
            Assert.Null(GameController.gameMode);
        }

        [Fact]
        public void LoadingScreenShowsEachTipForItsDisplayTime()
        {
            BootAndLogIn();
            FGUILoadingPanel loading = (FGUILoadingPanel)Gui.generalLoadingScreen;
            FGameTip[] tips = MainController.tips.tips;
            Assert.NotEmpty(tips);
            // The boot's loading screen is awaited away first, so the one shown here is a fresh
            // one.
            Until(() => !loading.actualStatus);

            Gui.ShowLoadingScreen();
            Until(() => loading.tipsPanel.Opacity >= 1f);
            string first = loading.tipTitle.Text;
            FGameTip shown = tips.Single(t => t.name == first);
            Assert.Equal(shown.text, loading.tipText.Text);
            float from = Time.time;
            Until(() => loading.tipTitle.Text != first);

            // A tip stays up for its display time, give or take up to 1.5 seconds, and counts one
            // display.
            Assert.InRange(Time.time - from, loading.tipDisplayTime, loading.tipDisplayTime + 1.5f);
            Assert.Equal(1, shown.displayedCount);
            Assert.Contains(tips, t => t.name == loading.tipTitle.Text);

            Gui.HideLoadingScreen();
            // Hiding the loading screen sets the tips panel's opacity to 0 at once.
            Assert.Equal(0f, loading.tipsPanel.Opacity);
        }

        [Fact]
        public void TipsGoRoundTheEnabledTipsLeastShownFirst()
        {
            BootAndLogIn();
            FGameTip a = new FGameTip { name = "A" };
            FGameTip b = new FGameTip { name = "B", disabled = true };
            FGameTip c = new FGameTip { name = "C" };
            MainController.tips.tips = new[] { a, b, c };

            // B is disabled, so the first two picks are A and C in either order; picking alone
            // counts no display.
            Assert.Equal(new[] { a, c }, new[] { MainController.tips.GetNextTip(), MainController.tips.GetNextTip() }.OrderBy(t => t.name));
            a.Displayed();
            // After A is displayed once and C not at all, C is least shown and is picked each
            // time.
            Assert.Same(c, MainController.tips.GetNextTip());
            Assert.Same(c, MainController.tips.GetNextTip());
            c.Displayed();
            c.Displayed();
            // With C shown twice and A once, A is picked again.
            Assert.Same(a, MainController.tips.GetNextTip());

            MainController.tips.tips = new[] { b };
            // With only a disabled tip, a tip still comes back, its text empty or null.
            Assert.Equal("", MainController.tips.GetNextTip().text ?? "");
        }

        [Fact]
        public void AchievementProgressNeverGoesBackAndIsSubmittedOnceComplete()
        {
            BootAndLogIn();
            FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;
            FAchievement achievements = FAchievement.instance;

            // Progress only rises: 40 is taken, 30 then is refused and the status stays "40/100";
            // an unknown id is refused.
            Assert.True(achievements.ReportProgress("ach_coins100", 40, 100));
            Assert.False(achievements.ReportProgress("ach_coins100", 30, 100));
            Assert.Equal("40/100", account.GetAchievementStatus("ach_coins100", ""));
            Assert.False(achievements.ReportProgress("no_such_achievement", 1, 1));

            FAchievementBase coins = new GameObject("Coins").AddComponent<FAchievementBase>();
            coins.achievementID = "ach_coins100";
            coins.targetValue = 100;
            coins.Setup();
            Assert.False(coins.completed);
            // Completing sets the account's status to the target, "100/100".
            coins.Complete();
            Assert.Equal("100/100", account.GetAchievementStatus("ach_coins100", ""));

            // Reporting 100 again is refused, since it does not rise.
            Assert.False(achievements.ReportProgress("ach_coins100", 100, 100));
            FAchievementBase again = new GameObject("Again").AddComponent<FAchievementBase>();
            again.achievementID = "ach_coins100";
            // A new achievement with the same id reads itself completed from the account on Setup,
            // its target value not set.
            again.Setup();
            Assert.True(again.completed);
        }
    }
}
