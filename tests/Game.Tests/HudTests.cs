using System;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The in-game HUD jobs (JOBS.md E5, E11, E12, E13) on the game scene Start builds.
    /// </summary>
    public class HudTests : EngineTest
    {
        public HudTests()
        {
            Flight.FreshProgram();
        }

        static FGameGUIControllerRC Hud
        {
            get { return GameController.sceneGUIController; }
        }

        static bool DynamicMessageShows(string text)
        {
            return Hud.console.dynamicMessagesPool.Any(m => m != null && m.busy && m.label.IsVisible && m.label.Text == text);
        }

        /// <summary>
        /// The timers' "minutes:seconds:milliseconds" text in seconds.
        /// </summary>
        static float Seconds(string text)
        {
            int[] parts = text.Split(':').Select(int.Parse).ToArray();
            return parts[0] * 60f + parts[1] + parts[2] / 1000f;
        }

        static float Number(string text)
        {
            return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void HudShowsTheCountdownSpeedHeightAndMissionTimers()
        {
            Rig.CargoMission();
            Flight.LoadScene();
            FGUIPauseMenu start = null;
            Assert.True(EngineLoop.RunUntil(() => Hud != null && (start = Hud.pauseMenu).gameModeStartMode && start.actualStatus, 3000));
            Assert.True(start.playButton.DoClick());
            Assert.True(EngineLoop.RunUntil(() => DynamicMessageShows("1"), 120));
            Assert.True(EngineLoop.RunUntil(() => DynamicMessageShows("GO ! "), 120));
            Assert.True(GameController.gameMode.gameStarted);

            VehicleController vc = GameController.localPlayer.actualVehicle;
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            float speed = Number(Hud.speedDisplay.timeDisplay_tm.text);
            Assert.Equal(FUnitConverter.ConvertSpeedToUser(vc.thisRigidbodyVelocityMagnitude), speed, 0);
            Assert.True(speed > 0f);
            Assert.Equal(FUnitConverter.ConvertMeasureToUser(vc.groundHeight), Number(Hud.heightDisplay.heightDisplay.Text), 0);
            Assert.True(vc.groundHeight > 1f);

            FGUITimer elapsed = Hud.statusBar.timers.Single(t => t.statusType == FGUIStatusDisplayType.TimeElapsed);
            FGUITimer remaining = Hud.statusBar.timers.Single(t => t.statusType == FGUIStatusDisplayType.TimeRemaining);
            string elapsedBefore = elapsed.timeDisplay.Text;
            Assert.Equal(GameController.timer.elapsedTime, Seconds(elapsedBefore), 0.05);
            Assert.Equal(GameController.timer.remainingTime, Seconds(remaining.timeDisplay.Text), 0.05);
            Assert.True(GameController.timer.elapsedTime > 1.5f && GameController.timer.remainingTime < 300f);
            EngineLoop.RunFor(1f);
            Assert.NotEqual(elapsedBefore, elapsed.timeDisplay.Text);
        }

        static FGameGUIControllerRC FindHud()
        {
            return UnityEngine.Object.FindObjectOfType<FGameGUIControllerRC>();
        }

        static FGameMode ModePrefab()
        {
            return ((GameObject)Resources.Load(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab)).GetComponent<FGameMode>();
        }

        [Fact]
        public void MapFollowsThePlayerAndSignsEachPilot()
        {
            ModePrefab().guiSettings.hasMap = true;
            FPlayer red = null;
            VehicleController vc = Flight.Play(() => red = Rig.Opponent("Red"));
            FGUICameraMap map = Hud.camera_map;
            Assert.True(map.gameObject.activeInHierarchy);
            FGUIMapPlayerSign mine = map.playerSigns.Single(s => s.player == GameController.localPlayer);
            Assert.Single(map.playerSigns, s => s.player == red);

            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            Vector3 plane = vc.this_transform.position;
            Assert.True(plane.z > 50f);
            Assert.Equal(plane.x, mine.transform.position.x, 1);
            Assert.Equal(plane.z, mine.transform.position.z, 1);
            Assert.Equal(map.transform.position.y - mine.distanceBelowCamera, mine.transform.position.y, 1);
            Assert.Equal(plane.z, map.transform.position.z, 1);
            Assert.Equal(GameSceneBuilder.MapHeight, map.transform.position.y, 1);

            Hud.ToggleHideGUI(true);
            Assert.False(map.gameObject.activeInHierarchy);
            Hud.ToggleHideGUI(false);
            Assert.True(map.gameObject.activeInHierarchy);
            Hud.SetupWithConfig(new FGameGUISettings { hasMap = false });
            Assert.False(map.gameObject.activeInHierarchy);
        }

        const string Sport = "Sport";
        const float SportHealth = 150f;

        /// <summary>
        /// A second plane in the game data (the trainer's build under another name), display models
        /// for both (the in-game select panel shows a model), and the in-game vehicle select panel on
        /// the HUD with its arrows and select button.
        /// </summary>
        static FGUIVehicleSelectPanel VehicleSelectExtras()
        {
            FGameData data = UnityEngine.Object.FindObjectOfType<FGameData>();
            FVehicleInfo trainer = data.vehicles[0];
            FVehicleInfo sport = Data.New<FVehicleInfo>(v =>
            {
                v.name = Sport;
                v.description = "Sport plane.";
                v.type = FGameItemType.Vehicle;
                v.vehicleType = FVehicleType.Plane;
                v.vehicleClass = trainer.vehicleClass;
                v.mainResource.resourceName = Sport;
                v.displayResource.resourceName = Sport + "_model";
                v.supportedDifficultyModes = trainer.supportedDifficultyModes;
            });
            data.vehicles = new[] { trainer, sport };
            trainer.displayResource.resourceName = GameCatalogue.Vehicle + "_model";
            foreach (FVehicleInfo v in data.vehicles)
            {
                GameObject model = GameHost.Obj(v.displayResource.resourceName, GameHost.PrefabRoot.transform);
                GameHost.Add<FCustomColorHandlerVehicle>(model);
                Resources.Register(GameCatalogue.VehiclesRoot + "/" + v.displayResource.resourceName, model);
            }

            Transform ui = FindHud().gameGUIMainPanel.transform.parent;
            FGUIVehicleSelectPanel panel = GameHost.Panel<FGUIVehicleSelectPanel>("VehicleSelectPanel", ui, p =>
            {
                p.displayScale = Vector3.one;
                p.colorSetupEnable = false;
            });
            Transform t = panel.transform;
            panel.mainDropdown = GameHost.Control<dfDropdown>("Classes", t, true);
            panel.nextArrow = GameHost.Button("NextArrow", t, panel.gameObject, "NextItem");
            panel.prevArrow = GameHost.Button("PrevArrow", t, panel.gameObject, "PreviousItem");
            panel.selectButton = GameHost.Button("SelectButton", t, panel.gameObject, "LoadSelection");
            GameHost.Control<dfLabel>("Label", panel.selectButton.transform, true);
            panel.actualMainItemNameDisplay = GameHost.Control<dfLabel>("Name", t, true);
            panel.vehicleHolder = GameHost.Obj("VehicleHolder", t).transform;
            return panel;
        }

        /// <summary>
        /// Flies the trainer in a round whose scene also holds the vehicle select panel, with the
        /// sport plane in the catalogue.
        /// </summary>
        static FGUIVehicleSelectPanel PlayWithVehicleSelect(out VehicleController trainer)
        {
            GameObject sport = Prefabs.Trainer();
            sport.GetComponent<VehicleController>().maxHealth = SportHealth;
            Resources.Register(GameCatalogue.VehiclesRoot + "/" + Sport, sport);
            FGUIVehicleSelectPanel panel = null;
            EngineLoop.RegisterScene(GameCatalogue.Scenario, () =>
            {
                GameSceneBuilder.Build(GameCatalogue.Scenario);
                panel = VehicleSelectExtras();
            });
            trainer = Flight.Play();
            return panel;
        }

        [Fact]
        public void VehicleSelectInTheRoundRespawnsThePilotInTheChosenPlane()
        {
            VehicleController trainer;
            FGUIVehicleSelectPanel panel = PlayWithVehicleSelect(out trainer);
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(1f);

            panel.ShowSubPanel();
            Assert.Equal(GameCatalogue.Vehicle, panel.actualMainItemNameDisplay.Text);
            Assert.True(panel.nextArrow.DoClick());
            Assert.Equal(Sport, panel.actualMainItemNameDisplay.Text);
            Assert.True(panel.selectButton.IsVisible);
            Assert.True(panel.selectButton.DoClick());
            EngineLoop.RunFor(0.1f);

            VehicleController plane = GameController.localPlayer.actualVehicle;
            Assert.NotSame(trainer, plane);
            Assert.Equal(SportHealth, plane.maxHealth);
            Assert.Equal(SportHealth, plane.actualHealth);
            Assert.True(trainer == null);
            Assert.True((plane.spawnTransform.position - Flight.HomeSpawn()).magnitude < 1f, "at " + plane.this_transform.position);
            Assert.Same(plane, GameController.gameMode.localGMPlayer.vehicle);
        }

        [Fact]
        public void CameraInputSwitchesToTheNextCameraAndRaisesTheCameraChange()
        {
            GameObject cameras = (GameObject)Resources.Load(Prefabs.CamerasRoot + "/" + Prefabs.CameraController);
            Camera inside = GameHost.Make<Camera>("InsideCamera", cameras.transform);
            FGameCameraFollow second = GameHost.Add<FGameCameraFollow>(inside.gameObject, f =>
            {
                f.name = "Inside";
                f.displayName = "Inside";
                f.type = FCameraType.Inside;
                f.cameraObject = inside.gameObject;
                f.mainCamera = new[] { inside };
            });
            FCameraController controller = cameras.GetComponent<FCameraController>();
            controller.availableCameras = controller.availableCameras.Concat(new FGameCamera[] { second }).ToArray();
            Flight.Play();
            var changes = new System.Collections.Generic.List<int>();
            GameController.onCameraChange += changes.Add;
            try
            {
                Rig.Press(InputId.Camera);
                Assert.Equal(new[] { 1 }, changes);
                Assert.Equal("Inside", GameController.actualFCamera.name);
                Rig.Press(InputId.Camera);
                Assert.Equal(new[] { 1, 0 }, changes);
                Assert.Equal("Follow", GameController.actualFCamera.name);
            }
            finally
            {
                GameController.onCameraChange -= changes.Add;
            }
        }

        [Fact]
        public void VehicleSwitchAsksFirstWhereTheScenarioForbidsItAndALockedPlaneIsRefused()
        {
            VehicleController trainer;
            FGUIVehicleSelectPanel panel = PlayWithVehicleSelect(out trainer);
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
            FVehicleInfo sportInfo = MainController.gameData.vehicles.Single(v => v.name == Sport);

            sportInfo.gameLock.lockActive = true;
            sportInfo.gameLock.type = FGameLockType.Int;
            sportInfo.gameLock.lockSaveString = "SportLock";
            sportInfo.gameLock.requiredInt = 1;
            panel.ShowSubPanel();
            Assert.True(panel.nextArrow.DoClick());
            Assert.Equal("Locked", FGUIButton.GetText(panel.selectButton));
            Assert.True(panel.selectButton.DoClick());
            Assert.True(window.actualStatus);
            Assert.Equal("Item Locked", window.titleLabel.Text);
            Assert.True(window.acceptButton.DoClick());
            EngineLoop.RunFor(0.6f);
            Assert.Same(trainer, GameController.localPlayer.actualVehicle);

            sportInfo.gameLock.lockActive = false;
            MainController.scenarioSettings.allowVehicleSwitch = false;
            panel.SelectedID(1);
            Assert.True(panel.selectButton.DoClick());
            Assert.True(window.actualStatus);
            Assert.Equal("Re-Load game mode ?", window.titleLabel.Text);
            Assert.True(window.cancelButton.DoClick());
            EngineLoop.RunFor(0.6f);
            Assert.Same(trainer, GameController.localPlayer.actualVehicle);

            Assert.True(panel.selectButton.DoClick());
            Assert.True(window.acceptButton.DoClick());
            EngineLoop.RunFor(0.1f);
            Assert.Equal(SportHealth, GameController.localPlayer.actualVehicle.maxHealth);
        }
    }
}
