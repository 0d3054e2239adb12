using System;
using System.Collections.Generic;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The in-game jobs (JOBS.md A3, A5, E1, E2, E9, E10, B6, B8, D9): the program boots to the menu,
    /// MainController.LoadGame brings up the Airfield scene, and each round is played through the
    /// pause/start panel, the HUD, the end panel and the vehicle passing the modes' triggers.
    /// </summary>
    public class GameModeTests : EngineTest
    {
        const string Scenario = GameCatalogue.Scenario;
        const string FreeFlight = GameCatalogue.FreeFlight;
        const string Morning = GameCatalogue.Level;
        const string Runway = GameSceneBuilder.StartHome;
        const string Hangar = GameSceneBuilder.Hangar;
        const string DoubleTapFire = GameSceneBuilder.DoubleTapFireTip;
        const string GateRun = GameCatalogue.GateRun;
        const string Race = GameCatalogue.Race;
        const string Sprint = GameCatalogue.Sprint;
        const string Circuit = GameCatalogue.Circuit;
        const string Marathon = GameCatalogue.Marathon;
        const string Rodeo = GameCatalogue.Rodeo;
        const string Duel = GameCatalogue.Duel;
        const string CoinRace = GameCatalogue.CoinRace;
        const string RaceSave = GameCatalogue.RaceSave;
        const float MarathonTime = GameCatalogue.MarathonTime;

        readonly List<int> startStatuses = new List<int>();

        /// <summary>
        /// The game's static choices start empty, as in a fresh program (the tests share one process).
        /// </summary>
        public GameModeTests()
        {
            FGameData.actualScenario = null;
            FGameData.actualGameMode = null;
            FGameData.actualTrack = null;
            FGameData.actualVehicle = null;
            GameController.gamePaused = false;
            GameController.startStatus = FGameStartStatus.NotSetUp;
            GameController.timer = null;
            GameController.onGameStartStatusChange += RecordStatus;
            Time.timeScale = 1f;
        }

        public override void Dispose()
        {
            GameController.onGameStartStatusChange -= RecordStatus;
            base.Dispose();
        }

        void RecordStatus(int status)
        {
            startStatuses.Add(status);
        }

        /// <summary>
        /// The program starts offline (no account server) and comes up in its menu.
        /// </summary>
        static void Boot()
        {
            GameHost.Boot();
            Until(() => Application.loadedLevelName == GameHost.MenuScene && FAccountsManager.sharedManager.CurrentAccount != null);
        }

        #region playing

        static void Until(Func<bool> condition, float seconds = 30f)
        {
            Assert.True(EngineLoop.RunUntil(condition, Mathf.CeilToInt(seconds / EngineLoop.frameDuration)));
        }

        /// <summary>
        /// A user's click: not quicker than a button takes presses (FGUIButton.pressRate).
        /// </summary>
        static void Click(dfControl button)
        {
            EngineLoop.RunFor(0.4f);
            Until(() => button.AcceptsUserInput);
            Assert.True(button.DoClick());
        }

        static dfControl ButtonOf(Component panel, string name)
        {
            return panel.transform.Find(name).GetComponent<dfControl>();
        }

        static FGameMode GameMode
        {
            get { return GameController.gameMode; }
        }

        static FGameModePlayer Local
        {
            get { return GameMode.localGMPlayer; }
        }

        static VehicleController Vehicle
        {
            get { return GameController.localPlayer.actualVehicle; }
        }

        static FGUIPauseMenu PauseMenu
        {
            get { return GameController.sceneGUIController.pauseMenu; }
        }

        static FGUIGameEndPanel EndPanel
        {
            get { return GameController.sceneGUIController.gameEndPanel; }
        }

        static float Score(string name)
        {
            return Local.GetScore(name).value;
        }

        static int Progress(string key)
        {
            return FPlayerPrefs.GetInt(key + (MainController.arcadePhysics ? MainController.arcadeModeSuffix : ""), true);
        }

        static bool AtStartPanel(string level)
        {
            return GameController.sceneGUIController != null && PauseMenu.gameModeStartMode && PauseMenu.actualStatus
                && FGameData.actualTrack != null && FGameData.actualTrack.name == level && GameMode != null
                && GameController.startStatus >= FGameStartStatus.GameModeLoaded;
        }

        /// <summary>
        /// Play in the menu: MainController.LoadGame with the chosen scenario, mode, level and
        /// vehicle, up to the mode's start panel.
        /// </summary>
        static void LoadGame(string mode, string level)
        {
            MainController.LoadGame(Scenario, mode, level, GameCatalogue.Vehicle);
            Until(() => AtStartPanel(level));
        }

        static void PressPlay()
        {
            Click(PauseMenu.playButton);
            Until(() => GameMode.gameStarted);
            Hover();
        }

        static void Play(string mode, string level)
        {
            LoadGame(mode, level);
            PressPlay();
        }

        /// <summary>
        /// The plane holds still in the air: the physics stand-in has no collision solver, so it
        /// goes from gate to gate by being put there.
        /// </summary>
        static void Hover()
        {
            Vehicle.this_rigidbody.useGravity = false;
            Vehicle.this_rigidbody.velocity = Vector3.zero;
        }

        static void FlyTo(Vector3 position)
        {
            Hover();
            Vehicle.this_rigidbody.position = position;
            Vehicle.this_transform.position = position;
            EngineLoop.RunFor(0.2f);
        }

        static void FlyThrough(Component trigger)
        {
            FlyTo(trigger.transform.position);
            FlyTo(trigger.transform.position + new Vector3(0f, 200f, 0f));
        }

        static void FlyLaps(int laps)
        {
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;
            for (int i = 0; i < laps; i++)
            {
                FlyThrough(gates[0]);
                FlyThrough(gates[1]);
            }
        }

        static void LandAt(string home)
        {
            FlyTo(GameController.vehicleHomesController.GetVehicleHome(home).transform.position + new Vector3(0f, 5f, 0f));
        }

        static void UntilEndScreen()
        {
            Until(() => EndPanel.actualStatus && EndPanel.secondPanel.IsVisible);
        }

        /// <summary>
        /// Another pilot in the round, on the red team, flying the chosen vehicle.
        /// </summary>
        static FPlayer Opponent(string name)
        {
            FPlayer pilot = EngineLoop.Build(() => GameHost.Make<FPlayer>(name, null, p =>
            {
                p.PlayerName = name;
                p.isLocal = false;
                p.isAi = true;
                p.wantedTeamIdentifier = "red";
            }));
            GameMode.AddPlayer(new FGameModePlayer { player = pilot, vehicleRes = FGameData.actualVehicle });
            return pilot;
        }

        static void ShootDown(FPlayer victim)
        {
            FDamage shot = new FDamage(1000f);
            shot.Owner = GameController.localPlayer;
            Assert.True(victim.actualVehicle.ApplyDamage(shot));
            EngineLoop.RunFor(0.1f);
        }

        #endregion

        [Fact]
        public void LoadGameBringsUpTheGameSceneAndPlayStartsItsMode()
        {
            Boot();

            LoadGame(FreeFlight, Morning);

            Assert.Equal(Scenario, Application.loadedLevelName);
            Assert.IsType<FGameMode_FreeFlight_rcp3>(MainController.gameModeHandler.actualGameModeLevel);
            Assert.Same(MainController.gameModeHandler.actualGameModeLevel, GameMode);
            Assert.Equal(new[] { FGameStartStatus.NotSetUp, FGameStartStatus.VehicleSpawned, FGameStartStatus.GameModeLoaded }, startStatuses);
            Assert.Equal("Play", PauseMenu.playButton_label.Text);
            Assert.NotNull(GameController.cameraController);
            Assert.Equal(Runway, Vehicle.home.name);
            Assert.False(GameMode.gameStarted);
            Assert.True(MainController.inputController.playerInputLock);

            Click(PauseMenu.playButton);
            float pressed = Time.time;
            Assert.False(PauseMenu.actualStatus);
            Until(() => GameMode.gameStarted);
            Assert.True(Time.time - pressed >= GameMode.startCountdownTimer);
            EngineLoop.RunFor(1f);

            Assert.Equal(FGameStartStatus.GameModeReady, startStatuses.Last());
            Assert.False(MainController.inputController.playerInputLock);
            Assert.False(GameController.playerVehicleLock);
            Assert.True(GameController.timer.running);
            Assert.InRange(GameController.timer.elapsedTime, 0.9f, 1.1f);
        }

        [Fact]
        public void FreeFlightGateRunEndsWithTheLandingAndShowsTheEndPanel()
        {
            Boot();
            Play(GateRun, GateRun);

            LandAt(Hangar);
            Assert.False(GameMode.gameEnded);

            FlyThrough(GameMode.checkpoints[0]);
            Assert.Same(GameController.vehicleHomesController.GetVehicleHome(Hangar).gameObject, GameController.actualTarget);
            LandAt(Hangar);

            Assert.True(EndPanel.firstPanel.IsVisible);
            Assert.Equal("Congratulations !", EndPanel.firstPanelTitle.Text);
            Assert.Equal(1, Progress("GateRun"));
            UntilEndScreen();
            Assert.True(GameMode.gameEnded);
            Assert.Equal("GateRun", EndPanel.title_disp.Text);
            Assert.Equal("THE END", EndPanel.rightButton.Text);
            Assert.False(GameController.sceneGUIController.gameGUIStatus);
        }

        [Fact]
        public void SimpleRaceCountsGatesInOrderOverItsLapsAndUnlocksTheNextLevel()
        {
            Boot();
            FGameModeLevelInfo circuit = FGameData.instance.scenarios[0].GetGameMode(Race).GetTrack(Circuit);
            Assert.False(circuit.IsAvailable());
            Play(Race, Sprint);

            FlyLaps(1);
            Assert.Equal(1, Local.actualLap);
            Assert.False(GameMode.gameEnded);
            Assert.True(GameMode.checkpoints[0].isActive);

            FlyLaps(1);
            UntilEndScreen();

            float lap1 = Score("Lap 1 TIME");
            float lap2 = Score("Lap 2 TIME");
            Assert.True(lap1 > 0f && lap2 > 0f);
            Assert.Equal(Math.Min(lap1, lap2), Score("Best Lap"));
            Assert.Equal(lap1 + lap2, Score("Total Time"), 0.05f);
            Assert.Equal(1, Progress(RaceSave));
            Assert.True(circuit.IsAvailable());
            Assert.Equal("Next level", EndPanel.rightButton.Text);
            Assert.Contains(EndPanel.statsDisplay, d => d.nameLabel.Text == "Best Lap" && d.control.IsVisible);
        }

        [Fact]
        public void CoinRodeoAddsEachCoinsScoreOnce()
        {
            Boot();
            Play(Rodeo, "Rodeo");
            FGameMode_CoinRodeo_coin[] coins = ((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins;

            FlyThrough(coins[0]);
            Assert.Equal(500f, Score("Score"));
            FlyThrough(coins[0]);
            Assert.Equal(500f, Score("Score"));
            FlyThrough(coins[1]);

            Assert.Equal(1200f, Score("Score"));
            Assert.Equal("1200", GameController.sceneGUIController.scoreDisplay.textDisplay.Text);
        }

        [Fact]
        public void DeathMatchCountsKillsAndWinsAtTheKillLimit()
        {
            Boot();
            LoadGame(Duel, "Duel");
            FPlayer red = Opponent("Red Baron");
            FPlayer green = Opponent("Green Hornet");
            PressPlay();
            Assert.Equal(Hangar, red.actualVehicle.home.name);

            ShootDown(red);
            Assert.Equal(1f, Score("Kills"));
            Assert.Equal(1f, GameMode.GetGMPlayer(red).GetScore("Deaths").value);
            Assert.False(GameMode.gameEnded);

            ShootDown(green);
            Assert.Equal(2f, Score("Kills"));
            Assert.Equal(0f, Score("Deaths"));
            Assert.Equal("Congratulations !", EndPanel.firstPanelTitle.Text);
            UntilEndScreen();
        }

        [Fact]
        public void TimedRaceFailsWhenItsTimeRunsOut()
        {
            Boot();
            Play(Race, Marathon);
            FlyThrough(GameMode.checkpoints[0]);
            float limit = GameController.timer.remainingTime;
            Assert.InRange(limit, 1f, MarathonTime * 2f);

            Until(() => EndPanel.actualStatus, limit + 1f);

            Assert.Equal(0f, GameController.timer.remainingTime);
            Assert.Equal("Failure!", EndPanel.firstPanelTitle.Text);
            Assert.True(Local.hasFailedGM);
            Assert.Equal(0, Progress(RaceSave));
            UntilEndScreen();
            Assert.False(EndPanel.rightButton.gameObject.activeSelf);
        }

        [Fact]
        public void StartLocationPanelMovesThePlaneToTheChosenHomeAndTheNextStartKeepsIt()
        {
            Boot();
            Play(GateRun, GateRun);
            FVehicleHome hangar = GameController.vehicleHomesController.GetVehicleHome(Hangar);
            FGUIStartLocationPanel panel = UnityEngine.Object.FindObjectOfType<FGUIStartLocationPanel>();

            panel.ShowSubPanel();
            Assert.Equal(Runway, panel.actualHomeNameDisplay.Text);
            Assert.False(panel.goButton.IsVisible);
            Click(panel.nextButton);
            Assert.Equal(Hangar, panel.actualHomeNameDisplay.Text);
            Click(panel.goButton);

            Assert.Same(hangar, GameController.actualPlayerHome);
            Assert.Equal(hangar.spawnPosition.position, Vehicle.spawnTransform.position);
            Assert.Equal(Hangar, FPlayerPrefs.GetString(Scenario + "_GateRun_sp", true));
            Assert.False(panel.goButton.IsVisible);

            LoadGame(GateRun, GateRun);
            Vector3 at = Vehicle.this_transform.position;
            Assert.Equal(hangar.spawnPosition.position.x, at.x, 1);
            Assert.Equal(hangar.spawnPosition.position.z, at.z, 1);
        }

        [Fact]
        public void RodeoRoundEndCompletesTheScoreAchievementAndSubmitsIt()
        {
            Boot();
            Play(Rodeo, "Rodeo");
            FlyThrough(((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins[0]);
            FlyThrough(((FGameMode_CoinRodeo_rcp3)GameMode).rodeoCoins[1]);

            Until(() => GameMode.gameEnded, 15f);

            FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;
            Assert.Equal("1/1", account.GetAchievementStatus("ach_rodeo1k", ""));
            Assert.True(FAchievement.instance.GetAchievement("ach_rodeo1k").completed);
            Assert.Equal("", account.GetAchievementStatus("ach_rodeo200k", ""));
            Assert.False(FAchievement.instance.GetAchievement("ach_coins100").completed);
        }

        [Fact]
        public void LoadingScreenShowsEachTipForItsDisplayTime()
        {
            Boot();
            FGUILoadingPanel loading = (FGUILoadingPanel)MainController.persistantGUI.generalLoadingScreen;
            FGameTip[] tips = MainController.tips.tips;
            Assert.NotEmpty(tips);
            Until(() => !loading.actualStatus);

            MainController.persistantGUI.ShowLoadingScreen();
            Until(() => loading.tipsPanel.Opacity >= 1f);
            string first = loading.tipTitle.Text;
            FGameTip shown = tips.Single(t => t.name == first);
            Assert.Equal(shown.text, loading.tipText.Text);
            float from = Time.time;
            Until(() => loading.tipTitle.Text != first);

            Assert.InRange(Time.time - from, loading.tipDisplayTime, loading.tipDisplayTime + 1.5f);
            Assert.Equal(1, shown.displayedCount);
            Assert.Contains(tips, t => t.name == loading.tipTitle.Text);

            MainController.persistantGUI.HideLoadingScreen();
            Assert.Equal(0f, loading.tipsPanel.Opacity);
        }

        [Fact]
        public void PauseMenuPausesResumesRetriesAndReturnsToTheMenu()
        {
            Boot();
            Play(FreeFlight, Morning);
            dfControl pauseButton = ButtonOf(GameController.sceneGUIController.gameGUIMainPanel, "PauseButton");

            Click(pauseButton);
            Assert.True(GameController.gamePaused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(PauseMenu.actualStatus);
            Assert.Equal("Resume", PauseMenu.playButton_label.Text);
            float elapsed = GameController.timer.elapsedTime;
            EngineLoop.RunFor(1f);
            Assert.Equal(elapsed, GameController.timer.elapsedTime);

            Click(PauseMenu.playButton);
            Assert.False(GameController.gamePaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(PauseMenu.actualStatus);
            EngineLoop.RunFor(0.5f);
            Assert.True(GameController.timer.elapsedTime > elapsed);

            Click(pauseButton);
            Click(ButtonOf(PauseMenu, "RetryButton"));
            Assert.Equal(1f, Time.timeScale);
            Until(() => AtStartPanel(Morning));
            Assert.False(GameMode.gameStarted);
            Assert.Equal(0f, GameController.timer.elapsedTime);

            Click(ButtonOf(PauseMenu, "MainMenuButton"));
            Click(MainController.persistantGUI.acceptWindow.acceptButton);
            Until(() => Application.loadedLevelName == GameHost.MenuScene);
            Assert.Null(GameController.gameMode);
        }

        [Fact]
        public void EndPanelOffersTheLeaderboardARetryAndTheNextLevel()
        {
            Boot();
            Play(Race, Sprint);
            FlyLaps(2);
            UntilEndScreen();

            Click(EndPanel.scoreboardButton);
            FGUIScoreboardPanel board = MainController.persistantGUI.scoreboardPanel;
            Assert.True(board.actualStatus);
            Assert.Equal("Race_Sprint", board.scoreboardName.Text);

            FGameMode sprint = GameMode;
            Click(EndPanel.leftButton.GetComponent<dfControl>());
            Assert.False(EndPanel.actualStatus);
            Until(() => AtStartPanel(Sprint));
            Assert.Same(sprint, GameMode);
            Assert.False(GameMode.gameStarted);

            PressPlay();
            FlyLaps(2);
            UntilEndScreen();
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            Until(() => AtStartPanel(Circuit));
            Assert.Equal("Race_Circuit", GameMode.name);
            Assert.Equal(Scenario, Application.loadedLevelName);
        }

        [Fact]
        public void AGateCountsOnlyInOrderAndOnlyOnceTheRoundHasStarted()
        {
            Boot();
            LoadGame(Race, Sprint);
            Hover();
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;

            FlyThrough(gates[0]);
            Assert.Equal(0, Local.nextCheckpointId);

            PressPlay();
            FlyThrough(gates[1]);
            Assert.Equal(0, Local.nextCheckpointId);
            Assert.False(gates[1].isActive);
            FlyThrough(gates[0]);
            Assert.Equal(1, Local.nextCheckpointId);
            Assert.True(gates[1].isActive);
        }

        [Fact]
        public void ProgressOnlyRisesAndArcadeAndRealisticUnlockSeparately()
        {
            Boot();
            FGameModeLevelInfo circuit = FGameData.instance.scenarios[0].GetGameMode(Race).GetTrack(Circuit);
            MainController.SetArcadePhysics(false);

            Play(Race, Marathon);
            FlyLaps(2);
            Assert.Equal(3, FPlayerPrefs.GetInt(RaceSave, true));
            Play(Race, Sprint);
            FlyLaps(2);
            UntilEndScreen();

            Assert.Equal(3, FPlayerPrefs.GetInt(RaceSave, true));
            Assert.Equal(0, FPlayerPrefs.GetInt(RaceSave + MainController.arcadeModeSuffix, true));
            Assert.True(circuit.IsAvailable());
            MainController.SetArcadePhysics(true);
            Assert.False(circuit.IsAvailable());
        }

        [Fact]
        public void EndPanelRefusesALockedNextLevelAndAfterTheLastLeadsToTheMenu()
        {
            Boot();
            Play(Race, Circuit);
            FlyLaps(2);
            UntilEndScreen();

            Assert.Equal("Locked", EndPanel.rightButton.Text);
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            EngineLoop.RunFor(2f);
            Assert.True(EndPanel.actualStatus);
            Assert.Equal(Circuit, FGameData.actualTrack.name);

            Play(Race, Marathon);
            FlyLaps(2);
            UntilEndScreen();
            Assert.Equal("THE END", EndPanel.rightButton.Text);
            Click(EndPanel.rightButton.GetComponent<dfControl>());
            Until(() => Application.loadedLevelName == GameHost.MenuScene);
        }

        [Fact]
        public void DeathMatchCrashCountsADeathButNoKillAndTheDeathLimitLoses()
        {
            Boot();
            Play(Duel, "Duel");
            dfControl resetButton = ButtonOf(GameController.sceneGUIController.gameGUIMainPanel, "ResetButton");

            Click(resetButton);
            Assert.Equal(1f, Score("Deaths"));
            Assert.Equal(0f, Score("Kills"));
            Assert.False(EndPanel.actualStatus);

            Until(() => Vehicle.actualHealth > 0f && GameController.sceneGUIController.gameGUIStatus, 10f);
            Hover();
            Click(resetButton);
            Assert.Equal(2f, Score("Deaths"));
            Assert.True(Local.hasFailedGM);
            Assert.Equal("Failure!", EndPanel.firstPanelTitle.Text);
        }

        [Fact]
        public void StartLocationsListOnlyThePlanesHomesAndTheStripGoesRoundItsSlots()
        {
            Boot();
            Play(GateRun, GateRun);
            FVehicleHomeLandingStrip hangar = (FVehicleHomeLandingStrip)GameController.vehicleHomesController.GetVehicleHome(Hangar);
            FGUIStartLocationPanel panel = UnityEngine.Object.FindObjectOfType<FGUIStartLocationPanel>();
            FGameGUIControllerRC_plane hud = (FGameGUIControllerRC_plane)GameController.sceneGUIController;
            panel.ShowSubPanel();

            Click(panel.nextButton);
            Assert.Equal(Hangar, panel.actualHomeNameDisplay.Text);
            Click(panel.nextButton);
            Assert.Equal(Runway, panel.actualHomeNameDisplay.Text);
            Click(panel.prevButton);
            Click(panel.goButton);

            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[0].position.position, Vehicle.spawnTransform.position);
            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[1].position.position, Vehicle.spawnTransform.position);
            hud.ChangeSpawnPosition();
            Assert.Equal(hangar.spawnPositions_info[0].position.position, Vehicle.spawnTransform.position);
        }

        [Fact]
        public void TipsGoRoundTheEnabledTipsLeastShownFirst()
        {
            Boot();
            FGameTip a = new FGameTip { name = "A" };
            FGameTip b = new FGameTip { name = "B", disabled = true };
            FGameTip c = new FGameTip { name = "C" };
            MainController.tips.tips = new[] { a, b, c };

            Assert.Equal(new[] { a, c }, new[] { MainController.tips.GetNextTip(), MainController.tips.GetNextTip() }.OrderBy(t => t.name));
            a.Displayed();
            Assert.Same(c, MainController.tips.GetNextTip());
            Assert.Same(c, MainController.tips.GetNextTip());
            c.Displayed();
            c.Displayed();
            Assert.Same(a, MainController.tips.GetNextTip());

            MainController.tips.tips = new[] { b };
            Assert.Equal("", MainController.tips.GetNextTip().text ?? "");
        }

        [Fact]
        public void AchievementProgressNeverGoesBackAndIsSubmittedOnceComplete()
        {
            Boot();
            FAccountBase account = FAccountsManager.sharedManager.CurrentAccount;
            FAchievement achievements = FAchievement.instance;

            Assert.True(achievements.ReportProgress("ach_coins100", 40, 100));
            Assert.False(achievements.ReportProgress("ach_coins100", 30, 100));
            Assert.Equal("40/100", account.GetAchievementStatus("ach_coins100", ""));
            Assert.False(achievements.ReportProgress("no_such_achievement", 1, 1));

            FAchievementBase coins = new GameObject("Coins").AddComponent<FAchievementBase>();
            coins.achievementID = "ach_coins100";
            coins.targetValue = 100;
            coins.Setup();
            Assert.False(coins.completed);
            coins.Complete();
            Assert.Equal("100/100", account.GetAchievementStatus("ach_coins100", ""));

            Assert.False(achievements.ReportProgress("ach_coins100", 100, 100));
            FAchievementBase again = new GameObject("Again").AddComponent<FAchievementBase>();
            again.achievementID = "ach_coins100";
            again.Setup();
            Assert.True(again.completed);
        }

        [Fact]
        public void CombatRoundShowsItsFireTipForSevenSecondsOnTheFirstThreeStartsOnly()
        {
            Boot();
            Play(Duel, "Duel");
            GameObject tip = FGUITipController.GetTip(DoubleTapFire).tips[0].objects[0];

            Assert.True(tip.activeSelf);
            EngineLoop.RunFor(6f);
            Assert.True(tip.activeSelf);
            EngineLoop.RunFor(1.5f);
            Assert.False(tip.activeSelf);

            FPlayerPrefs.SetInt("DTF_tip", 3, true);
            Play(Duel, "Duel");
            Assert.False(tip.activeSelf);
        }

        [Fact]
        public void ARaceThatResetsItsCoinsEachLapLetsThemBeCollectedAgain()
        {
            Boot();
            Play(CoinRace, CoinRace);
            FCoin coin = GameMode.coins.Single();
            List<FGameModeCheckpoint> gates = GameMode.checkpoints;
            dfLabel display = GameController.sceneGUIController.coinDisplay.display;
            Assert.Equal("0/1", display.Text);

            FlyThrough(gates[0]);
            FlyThrough(coin);
            FlyThrough(coin);
            Assert.Equal("1/1", display.Text);
            Assert.False(coin.gameObject.activeSelf);
            FlyThrough(gates[1]);

            Assert.Equal(1, Local.actualLap);
            Assert.True(coin.gameObject.activeSelf);
            Assert.Equal("0/1", display.Text);
            FlyThrough(coin);
            Assert.Equal("1/1", display.Text);
        }
    }
}
