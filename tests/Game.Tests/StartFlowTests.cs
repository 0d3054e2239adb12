/*
 * Drives the Start program end to end: each test gets its own CloudServer.Server, points the
 * client's login base URL at it and clears the static state an earlier test left behind.
 * BootAndLogIn builds the loader scene, lets a test alter FGameData, and then logs a pilot in
 * through DemoScript. From there the tests only advance the engine loop: Until runs frames until a
 * condition holds and fails after a bounded count, so a stalled flow fails instead of hanging.
 * Click waits for a button to accept input before pressing it. Dispose undoes what the constructor
 * set up, in reverse.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LorsaVex;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The Start program against the server stand-in started for each test, with the game's static
    /// choices cleared; the user's clicks are DemoScript's steps or the scene's buttons.
    /// </summary>
    public abstract class ProgramTest : EngineTest
    {
        /// <summary>
        /// Key under which the server records this game's statistics, such as the access counter
        /// checked after boot.
        /// </summary>
        protected const string Game = LoaderSceneBuilder.GameIdentifier;

        protected readonly CloudServer.Server server = new CloudServer.Server();

        protected ProgramTest()
        {
            // Start runs before BaseUrl is read, so the URL handed to the client is that of this
            // test's running server.
            server.Start(0);
            LorsaVexConst.kLoginServerURLBase = server.BaseUrl;
            // The statics live as long as the process and outlast a single test, so clearing them
            // here lets every test begin as a newly started program.
            ForgetThePreviousProgram();
        }

        /// <summary>What the game's statics still hold from the program before, which a new program starts without.</summary>
        protected static void ForgetThePreviousProgram()
        {
            // The client caches, for up to an hour, which host holds a key or a user's data: a host
            // of the previous test's server, which has gone.
            foreach (string cache in new[] { "key2host", "uid2loc" })
            {
                ((Dictionary<string, string>)typeof(LorsaVexConnection).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
            // The scenario, mode, track and vehicle chosen in an earlier round are dropped, so the
            // next round is chosen anew.
            FGameData.actualScenario = null;
            FGameData.actualGameMode = null;
            FGameData.actualTrack = null;
            FGameData.actualVehicle = null;
            MainController.multiplayerMode = false;
            GameController.gamePaused = false;
            GameController.startStatus = FGameStartStatus.NotSetUp;
            // A test that ended while paused leaves timeScale at 0, and Unity's physics and scaled
            // time would then stand still in the next test.
            Time.timeScale = 1f;
        }

        public override void Dispose()
        {
            // The server stops only after the base class has disposed, and the URL is cleared
            // afterwards, so no later program reaches a host that has stopped.
            base.Dispose();
            server.Stop();
            LorsaVexConst.kLoginServerURLBase = null;
        }

        protected static FGUIPersistantController Gui
        {
            get { return MainController.persistantGUI; }
        }

        /// <summary>
        /// Seconds become a frame count rounded up; if frameDuration were 0.02, the default 60
        /// seconds would allow 3000 frames. The assertion fails when the condition is still false
        /// after that count.
        /// </summary>
        protected static void Until(Func<bool> condition, float seconds = 60f)
        {
            Assert.True(EngineLoop.RunUntil(condition, Mathf.CeilToInt(seconds / EngineLoop.frameDuration)));
        }

        protected static void Click(dfControl button)
        {
            // Half a second of frames runs before the wait; then the button gets up to ten seconds
            // to accept input, and DoClick must report that the click was taken.
            EngineLoop.RunFor(0.5f);
            Until(() => button.AcceptsUserInput, 10f);
            Assert.True(button.DoClick());
        }

        protected static dfButton Button(string path)
        {
            // GameObject.Find returns null for a path that doesn't exist, so a wrong path ends in
            // an exception here rather than in a failed assertion.
            return GameObject.Find(path).GetComponent<dfButton>();
        }

        /// <summary>The program starts (its loader scene as GameHost builds it, then data changes) and the pilot logs in.</summary>
        protected static void BootAndLogIn(Action<FGameData> data = null, string pilot = DemoScript.PilotName)
        {
            GameHost.RegisterScenes();
            // The loader scene's builder first builds the scene as LoaderSceneBuilder does and
            // only then passes FGameData to the callback, so a test's changes are in place when
            // the scene loads.
            EngineLoop.RegisterScene(GameHost.LoaderScene, () =>
            {
                LoaderSceneBuilder.Build();
                if (data != null)
                {
                    data(GameObject.Find("_GameControllers/GameData").GetComponent<FGameData>());
                }
            });
            EngineLoop.LoadSceneNow(GameHost.LoaderScene);
            DemoScript.Begin(int.MaxValue);
            // pilot defaults to DemoScript.PilotName, the alias that the menu test expects on the
            // current account.
            DemoScript.Login(pilot);
        }
    }

    /// <summary>
    /// The program's start flow (boot, menu, a round, back to the menu, reload and quit) through GameHost's scene builders.
    /// </summary>
    public class StartFlowTests : ProgramTest
    {
        static bool StartPanelShown()
        {
            FGameGUIControllerRC hud = GameController.sceneGUIController;
            // hud is null until a game scene exists; the start panel counts as shown only while
            // the pause menu is both in its game-mode start mode and visible.
            return hud != null && hud.pauseMenu.gameModeStartMode && hud.pauseMenu.actualStatus;
        }

        static VehicleController Flying()
        {
            // This is the whole path to a started round: log in, choose and play, wait for the
            // start panel, press play, and wait until the mode reports the game as started.
            BootAndLogIn();
            DemoScript.ChooseAndPlay();
            Until(StartPanelShown);
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
            return GameController.localPlayer.actualVehicle;
        }

        [Fact]
        public void TheLoaderCountsTheStartAndLoadsTheMainMenuKeepingItsManagers()
        {
            GameHost.Boot();
            FAccountsManager accounts = FAccountsManager.sharedManager;
            Assert.Equal(FSceneType.LoaderScene, MainController.actualSceneType);

            Until(() => Application.loadedLevelName == GameHost.MenuScene && MainController.actualSceneType == FSceneType.MainMenu);
            // The count must reach exactly 1, so the loader reports one start for each boot.
            Until(() => server.Live.StatCount(Game, "general.access.counter") == 1);
            Assert.Equal(GameHost.MenuScene, MainController.mainMenuSceneName);
            // Assert.Same checks that the accounts manager created in the loader scene is the same
            // object after the menu scene has loaded.
            Assert.Same(accounts, FAccountsManager.sharedManager);
            Assert.NotNull(GameController.menuGUIController);
        }

        [Fact]
        public void TheMenuComesUpAfterTheLoginWithItsMusicAndTheServersFaqLink()
        {
            BootAndLogIn();

            FGameGUIControllerMenu_rcp menu = (FGameGUIControllerMenu_rcp)GameController.menuGUIController;
            Assert.Equal(DemoScript.PilotName, FAccountsManager.sharedManager.CurrentAccount.UserAlias);
            Assert.True(menu.startPanel.actualStatus);
            Assert.False(Gui.logoScreen.actualStatus);
            Assert.False(Gui.generalLoadingScreen.actualStatus);
            EngineLoop.RunFor(1f);
            // The music check waits one second after the menu appears.
            Assert.Equal(Prefabs.MenuTrack, FMusicController.instance.audio_source.clip.name);
            Assert.True(FMusicController.instance.audio_source.isPlaying);
            // The FAQ link is built from the server's base URL, so it follows whatever address
            // this test's server has.
            Assert.Equal(server.BaseUrl + "/gamedata/faq.html", menu.faqLink);
        }

        [Fact]
        public void PlayGoesThroughTheNeutralSceneToAReadyGameWithTheChosenVehicle()
        {
            BootAndLogIn();
            DemoScript.ChooseAndPlay();
            Assert.True(Gui.generalLoadingScreen.actualStatus);

            Until(() => MainController.actualSceneType == FSceneType.NeutralScene);
            Until(() => Application.loadedLevelName == GameCatalogue.Scenario);
            Until(StartPanelShown);

            Assert.Equal(FSceneType.GameScene, MainController.actualSceneType);
            Assert.Equal(GameCatalogue.FreeFlight, GameController.gameMode.name);
            Assert.Equal(GameCatalogue.Vehicle, GameController.localPlayer.actualVehicle.name);
            Assert.NotNull(GameController.cameraController);
            // Gravity depends on arcadePhysics; precision 1 compares both values rounded to one
            // decimal place.
            Assert.Equal(MainController.arcadePhysics ? -24.5f : -98.1f, Physics.gravity.y, 1);
        }

        [Fact]
        public void TheVehicleGainsSpeedUnderThrottleAndClimbsUnderElevator()
        {
            VehicleController plane = Flying();
            FInputController input = MainController.inputController;
            FGUISpeedDisplay speedDisplay = GameController.sceneGUIController.speedDisplay;
            Assert.Equal(0f, plane.actualEnginesPower);
            WheelCollider[] wheels = plane.GetComponentsInChildren<WheelCollider>();
            // Before any throttle, the engines are at zero power and every wheel touches the
            // ground.
            Assert.True(Array.TrueForAll(wheels, w => w.isGrounded));

            // Throttle is held at 0 for half a second and then at full for four seconds before
            // speed and power are checked.
            input.SetInput(InputId.Throttle, 0f);
            EngineLoop.RunFor(0.5f);
            input.SetInput(InputId.Throttle, 1f);
            EngineLoop.RunFor(4f);
            Assert.True(plane.actualEnginesPower > 0.9f);
            Assert.True(plane.thisRigidbodyVelocityMagnitude > 50f);
            // InvariantCulture makes the parse expect '.' as the decimal separator whatever the
            // machine's culture is.
            Assert.True(float.Parse(speedDisplay.timeDisplay_tm.text, System.Globalization.CultureInfo.InvariantCulture) > 10f);

            float level = plane.this_transform.position.y;
            // Pitch is held at -0.5 for one second and then released for three; the test expects
            // at least 30 units of climb and no wheel on the ground.
            input.SetInput(InputId.Pitch, -0.5f);
            EngineLoop.RunFor(1f);
            input.SetInput(InputId.Pitch, 0f);
            EngineLoop.RunFor(3f);
            Assert.True(plane.this_transform.position.y > level + 30f);
            Assert.False(Array.Exists(wheels, w => w.isGrounded));
        }

        [Fact]
        public void PauseStopsTimeAndTheMainMenuButtonReturnsThroughTheNeutralScene()
        {
            Flying();
            Click(Button("GameGUI/UI Root/GameGUIPanel/PauseButton"));
            Until(() => GameController.gamePaused);
            // While paused, timeScale is 0; the return to the menu must restore it to 1 and clear
            // the paused flag.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(GameController.sceneGUIController.pauseMenu.actualStatus);

            Click(Button("GameGUI/UI Root/PausePanel/MainMenuButton"));
            Until(() => Gui.acceptWindow.actualStatus);
            Assert.Equal("Return to Main Menu. Proceed ?", Gui.acceptWindow.mainLabel.Text);
            Click(Gui.acceptWindow.acceptButton);

            Until(() => MainController.actualSceneType == FSceneType.NeutralScene);
            Assert.False(GameController.gamePaused);
            Assert.Equal(1f, Time.timeScale);
            Until(() => GameController.menuGUIController != null && GameController.menuGUIController.startPanel.actualStatus);
            Assert.Equal(GameHost.MenuScene, Application.loadedLevelName);
        }

        [Fact]
        public void ARoundAfterTheMenuAndAnInGameReloadStillReachTheStartPanelAndFly()
        {
            Flying();
            FPlayer pilot = GameController.localPlayer;
            DemoScript.PauseAndBackToMenu();
            // The same FPlayer object outlives the return to the menu, and the next round keeps
            // its vehicle.
            Assert.Same(pilot, GameController.localPlayer);

            DemoScript.ChooseAndPlay();
            Until(StartPanelShown);
            Click(GameController.sceneGUIController.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
            Assert.Same(pilot.actualVehicle, GameController.localPlayer.actualVehicle);

            // An in-game reload also passes through the neutral scene and ends at the same
            // scenario's start panel.
            MainController.ReloadScene();
            Until(() => MainController.actualSceneType == FSceneType.NeutralScene);
            Until(StartPanelShown);
            Assert.Equal(GameCatalogue.Scenario, Application.loadedLevelName);
            Assert.NotNull(pilot.actualVehicle);
        }

        [Fact]
        public void TheQuitButtonAsksAndEndsTheFrameLoopOnlyWhenConfirmed()
        {
            BootAndLogIn();
            dfButton quit = Button("MenuGUI/UI Root/GeneralButtons/QuitButton");

            Click(quit);
            Until(() => Gui.acceptWindow.actualStatus);
            Click(Gui.acceptWindow.cancelButton);
            EngineLoop.RunFor(1f);
            // Cancelling must leave the loop running a full second later.
            Assert.False(EngineLoop.quitRequested);

            Click(quit);
            Until(() => Gui.acceptWindow.actualStatus);
            Click(Gui.acceptWindow.acceptButton);
            int frame = Time.frameCount;
            EngineLoop.Run(3600);
            Assert.True(EngineLoop.quitRequested);
            // Run would allow 3600 frames, but after confirming, the loop must stop within 10.
            Assert.True(Time.frameCount - frame < 10);
        }
    }
}
