/*
 * Drives the game scene through the engine loop and checks what the HUD shows against the game
 * controllers' own state: countdown, speed, height, timers, map, camera cycling, vehicle switching
 * and the out-of-scenario return. Each test starts from a fresh program, plays a flight through
 * the Flight and Rig helpers, and then reads the GUI and controller statics that the scene build
 * fills in. Buttons are clicked only after they accept input, and waits are bounded by RunUntil
 * limits, so a stuck screen fails the assertion instead of hanging.
 */
using System;
using System.Linq;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The in-game HUD on the game scene Start builds: the
    /// cameras, the HUD and the out-of-scenario warning, the map, the vehicle switch.
    /// </summary>
    public class HudTests : EngineTest
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so this reset runs before each test and
        /// static game state left by an earlier test cannot leak into the next one.
        /// </summary>
        public HudTests()
        {
            Flight.FreshProgram();
        }

        static FGameGUIControllerRC Hud
        {
            // Read on every access, so it is null until the game scene has built its GUI
            // controller; the first test polls for it to become non-null.
            get { return GameController.sceneGUIController; }
        }

        static bool DynamicMessageShows(string text)
        {
            // Only pooled messages that are in use and visible count, null slots are skipped, and
            // the text must match exactly, trailing spaces included.
            return Hud.console.dynamicMessagesPool.Any(m => m != null && m.busy && m.label.IsVisible && m.label.Text == text);
        }

        /// <summary>
        /// The timers' "minutes:seconds:milliseconds" text in seconds.
        /// </summary>
        static float Seconds(string text)
        {
            // For example "01:05:250" splits to 1, 5 and 250, giving 60 + 5 + 0.25 = 65.25
            // seconds; a text with fewer than three parts or a non-digit part throws.
            int[] parts = text.Split(':').Select(int.Parse).ToArray();
            return parts[0] * 60f + parts[1] + parts[2] / 1000f;
        }

        static float Number(string text)
        {
            // Invariant culture makes a dot the decimal separator whatever the machine's culture
            // is, so "12.5" always reads as twelve and a half.
            return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void HudShowsTheCountdownSpeedHeightAndTheTimersOfATimedRound()
        {
            GameHost.Boot();
            // The menu scene and a current account must both be ready before a game can be loaded.
            Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == GameHost.MenuScene && FAccountsManager.sharedManager.CurrentAccount != null, 3000));
            MainController.LoadGame(GameCatalogue.Scenario, GameCatalogue.Airbus, GameCatalogue.Airbus, GameCatalogue.Vehicle);
            FGUIPauseMenu start = null;
            // start is assigned inside the condition, so once the wait succeeds it holds the pause
            // menu that is showing in start mode.
            Assert.True(EngineLoop.RunUntil(() => Hud != null && (start = Hud.pauseMenu).gameModeStartMode && start.actualStatus, 3000));
            Assert.True(start.playButton.DoClick());
            // The countdown must reach "1" and then "GO ! " before the round counts as started.
            Assert.True(EngineLoop.RunUntil(() => DynamicMessageShows("1"), 300));
            Assert.True(EngineLoop.RunUntil(() => DynamicMessageShows("GO ! "), 120));
            Assert.True(GameController.gameMode.gameStarted);

            VehicleController vc = GameController.localPlayer.actualVehicle;
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            float speed = Number(Hud.speedDisplay.timeDisplay_tm.text);
            // Precision 0 rounds both values to whole numbers, so the display only has to agree
            // with the rigidbody speed after the user-unit conversion.
            Assert.Equal(FUnitConverter.ConvertSpeedToUser(vc.thisRigidbodyVelocityMagnitude), speed, 0);
            // A positive speed rules out the check above passing with two zeros; the height check
            // below is guarded the same way.
            Assert.True(speed > 0f);
            Assert.Equal(FUnitConverter.ConvertMeasureToUser(vc.groundHeight), Number(Hud.heightDisplay.heightDisplay.Text), 0);
            Assert.True(vc.groundHeight > 1f);

            // Single throws if the status bar has no timer of this type or has more than one.
            FGUITimer elapsed = Hud.statusBar.timers.Single(t => t.statusType == FGUIStatusDisplayType.TimeElapsed);
            FGUITimer remaining = Hud.statusBar.timers.Single(t => t.statusType == FGUIStatusDisplayType.TimeRemaining);
            string elapsedBefore = elapsed.timeDisplay.Text;
            // Both timer texts must be within 0.05 seconds of the game timer's values.
            Assert.Equal(GameController.timer.elapsedTime, Seconds(elapsedBefore), 0.05);
            Assert.Equal(GameController.timer.remainingTime, Seconds(remaining.timeDisplay.Text), 0.05);
            // After two seconds of flight the elapsed time is past 1.5 s and the remaining time
            // has dropped below the start timeout, so the round clock is running.
            Assert.True(GameController.timer.elapsedTime > 1.5f && GameController.timer.remainingTime < GameController.gameMode.startTimeoutTime);
            EngineLoop.RunFor(1f);
            // The elapsed text must change after one more second, which shows the display is
            // refreshed and not written only once.
            Assert.NotEqual(elapsedBefore, elapsed.timeDisplay.Text);
        }

        /// <summary>
        /// The plane is put at a place and holds still there (the physics stand-in has no collision
        /// solver to fly it there precisely).
        /// </summary>
        internal static void FlyTo(VehicleController vc, Vector3 position)
        {
            // Gravity off and a zero velocity keep the vehicle where it is placed; both the
            // rigidbody and the transform are set, so reads through either one see the new place
            // at once.
            vc.this_rigidbody.useGravity = false;
            vc.this_rigidbody.velocity = Vector3.zero;
            vc.this_rigidbody.position = position;
            vc.this_transform.position = position;
        }

        static void Click(dfControl button)
        {
            // The short run lets earlier screen changes play out before the wait for the control
            // to accept input; DoClick must report that the click was taken.
            EngineLoop.RunFor(0.4f);
            Assert.True(EngineLoop.RunUntil(() => button.AcceptsUserInput, 600));
            Assert.True(button.DoClick());
        }

        static dfButton Button(string path)
        {
            // The path runs from the scene root down to the button's game object.
            return GameObject.Find(path).GetComponent<dfButton>();
        }

        [Fact]
        public void MapFollowsThePlayerAndTheMapPanelMarksTheHomes()
        {
            FPlayer red = null;
            // Play runs the callback during setup, which both adds the opponent and captures it in
            // red.
            VehicleController vc = Flight.Play(() => red = Rig.Opponent("Red"));
            FGUICameraMap map = Hud.camera_map;
            Assert.True(map.gameObject.activeInHierarchy);
            // Each player must have exactly one sign on the map camera.
            FGUIMapPlayerSign mine = map.playerSigns.Single(s => s.player == GameController.localPlayer);
            Assert.Single(map.playerSigns, s => s.player == red);

            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(2f);
            Vector3 plane = vc.this_transform.position;
            // The plane must have moved more than 50 units along z, so following is checked away
            // from the start point.
            Assert.True(plane.z > 50f);
            Assert.Equal(plane.x, mine.transform.position.x, 1);
            Assert.Equal(plane.z, mine.transform.position.z, 1);
            // The sign sits at the plane's x and z, distanceBelowCamera under the map camera.
            Assert.Equal(map.transform.position.y - mine.distanceBelowCamera, mine.transform.position.y, 1);
            // The map camera follows the plane along z but keeps the fixed MapHeight.
            Assert.Equal(plane.z, map.transform.position.z, 1);
            Assert.Equal(GameSceneBuilder.MapHeight, map.transform.position.y, 1);

            // Hiding the GUI also deactivates the map camera's object, and showing it again brings
            // it back.
            Hud.ToggleHideGUI(true);
            Assert.False(map.gameObject.activeInHierarchy);
            Hud.ToggleHideGUI(false);
            Assert.True(map.gameObject.activeInHierarchy);

            FGUIMapController_rcp panel = UnityEngine.Object.FindObjectOfType<FGUIMapController_rcp>();
            Click(Button("GameGUI/UI Root/GameGUIPanel/MapButton"));
            // The panel's map texture is loaded after opening, so the test waits for it before
            // reading the markers.
            Assert.True(EngineLoop.RunUntil(() => panel.mainMapSprite.Texture != null, 60));
            Assert.Equal(3, panel.mapElements.Count);
            // A marker is found by its name label; Single throws if that home is missing or
            // appears twice.
            Func<string, float> markerX = home => panel.mapElements.Single(e => e.nameLabel.Text == home).control.RelativePosition.x;
            float runway = markerX(GameSceneBuilder.StartHome);
            // On the panel the hangar lies to the right of the start home and the helipad to its
            // left.
            Assert.True(markerX(GameSceneBuilder.Hangar) > runway && markerX(GameSceneBuilder.Helipad) < runway);
        }

        /// <summary>
        /// The first flight lesson completed earlier opens the glider (the trainer's build).
        /// </summary>
        static void GliderOpened()
        {
            // The arcade suffix is added when arcade physics is on, so the flag of 1 lands in the
            // save key that the current physics mode reads.
            FPlayerPrefs.SetInt(GameCatalogue.SchoolSave + (MainController.arcadePhysics ? MainController.arcadeModeSuffix : ""), 1);
        }

        static void ShowItem(FGUIVehicleSelectPanel panel, string name)
        {
            // At most three clicks on the next arrow are made, so the wanted item must be within
            // three steps of the one shown.
            for (int i = 0; i < 3 && panel.actualMainItemNameDisplay.Text != name; i++)
            {
                Click(panel.nextArrow);
            }
            Assert.Equal(name, panel.actualMainItemNameDisplay.Text);
        }

        static void AssertFliesTheGlider(VehicleController trainer)
        {
            VehicleController plane = GameController.localPlayer.actualVehicle;
            // The pilot must have a new vehicle, and the old one must compare equal to null.
            Assert.NotSame(trainer, plane);
            Assert.True(trainer == null);
            Assert.Equal(GameCatalogue.Glider, FGameData.actualVehicle.name);
            Assert.Equal(GameCatalogue.Glider, GameController.gameMode.localGMPlayer.vehicleRes.name);
            Assert.Same(plane, GameController.gameMode.localGMPlayer.vehicle);
            // The glider must start within one unit of the home spawn; the message reports where
            // it actually is.
            Assert.True((plane.spawnTransform.position - Flight.HomeSpawn()).magnitude < 1f, "at " + plane.this_transform.position);
        }

        [Fact]
        public void PauseMenuVehicleButtonSwitchesThePilotToTheChosenPlane()
        {
            VehicleController trainer = Flight.Play();
            GliderOpened();
            // The vehicle button is reached through the pause menu, so the game has to be paused
            // first.
            Click(Button("GameGUI/UI Root/GameGUIPanel/PauseButton"));
            Assert.True(EngineLoop.RunUntil(() => GameController.gamePaused, 60));
            Click(Hud.pauseMenu.vehicleButton);

            FGUIVehicleSelectPanel panel = MainController.persistantGUI.GetVehicleSelectPanel().GetComponent<FGUIVehicleSelectPanel>();
            Assert.True(MainController.persistantGUI.fGUIGeneralSettingsPanel.vehicleSettingsPanel.actualStatus);
            Assert.True(panel.actualStatus);
            // The select panel opens on the vehicle being flown.
            Assert.Equal(GameCatalogue.Vehicle, panel.actualMainItemNameDisplay.Text);
            ShowItem(panel, GameCatalogue.Glider);
            // With the glider opened, the select button offers to load it instead of showing it as
            // locked.
            Assert.Equal("Load", FGUIButton.GetText(panel.selectButton));
            Click(panel.selectButton);

            AssertFliesTheGlider(trainer);
            // Choosing a vehicle closes the general settings panel.
            Assert.False(MainController.persistantGUI.fGUIGeneralSettingsPanel.actualStatus);

            // The helicopter, which the runway does not take, starts on the helipad and flies.
            Click(Hud.pauseMenu.vehicleButton);
            ShowItem(panel, GameCatalogue.Heli);
            Click(panel.selectButton);
            VehicleController heli = GameController.localPlayer.actualVehicle;
            Assert.Equal(GameCatalogue.Heli, heli.name);
            Vector3 helipad = GameController.vehicleHomesController.GetVehicleHome(GameSceneBuilder.Helipad).spawnPosition.position;
            // The helicopter must spawn within one unit of the helipad home's spawn point.
            Assert.True((heli.spawnTransform.position - helipad).magnitude < 1f, "at " + heli.this_transform.position);
            Click(Hud.pauseMenu.playButton);
            EngineLoop.RunFor(0.5f);
            Flight.ArmAndThrottle(0.9f);
            EngineLoop.RunFor(1.5f);
            // After resuming at 0.9 throttle for 1.5 s, the helicopter must have climbed more than
            // 20 units above the helipad.
            Assert.True(heli.this_transform.position.y > helipad.y + 20f, "at " + heli.this_transform.position);
        }

        [Fact]
        public void CameraInputCyclesTheFollowGroundAndTvCameras()
        {
            VehicleController vc = Flight.Play();
            Flight.ArmAndThrottle(1f);
            var changes = new System.Collections.Generic.List<int>();
            // The recorder is removed in the finally block, so it cannot keep collecting camera
            // changes after this test ends.
            GameController.onCameraChange += changes.Add;
            try
            {
                Assert.Equal(Prefabs.FollowCamera, GameController.actualFCamera.name);
                // Each press moves one step through follow, ground and TV and back to follow,
                // which the change list below records as 1, 2, 0.
                Rig.Press(InputId.Camera);
                Assert.Equal(Prefabs.GroundCamera, GameController.actualFCamera.name);
                Transform ground = GameController.actualFCamera.transform;
                Vector3 from = ground.position;
                // It starts at the runway area's safe place, behind the runway's start.
                Assert.True((from - GameSceneBuilder.CameraSafeOffset).magnitude < 10f, "at " + from);
                EngineLoop.RunFor(3f);
                Vector3 toPlane = vc.this_transform.position - ground.position;
                Assert.True((ground.position - from).magnitude > 10f);
                Assert.True(Vector3.Angle(ground.forward, toPlane) < 10f);
                // Over three seconds the ground camera must move more than 10 units, aim within 10
                // degrees of the plane and zoom below a 50-degree field of view.
                Assert.True(GameController.actualGameCamera.fieldOfView < 50f);

                Rig.Press(InputId.Camera);
                Assert.Equal(Prefabs.TvCamera, GameController.actualFCamera.name);
                FScenarioCameraBase tv = FScenarioCameraController.instance.actualSelectedCamera;
                Assert.Same(tv.thisCamera, GameController.actualGameCamera);
                Assert.True(tv.thisCamera.enabled && tv.target_isVisible);
                // The main HUD panel is off while the TV camera is in use and comes back on with
                // the follow camera.
                Assert.False(Hud.gameGUIMainPanel.actualStatus);

                Rig.Press(InputId.Camera);
                Assert.Equal(Prefabs.FollowCamera, GameController.actualFCamera.name);
                // Leaving the TV camera switches off its audio listener.
                Assert.False(tv.thisAudioListener.enabled);
                Assert.True(Hud.gameGUIMainPanel.actualStatus);
                Assert.Equal(new[] { 1, 2, 0 }, changes);

                // Far over the field, the TV camera is one in range with the vehicle in front of it
                // (held there past the cameras' two-second switch limit, so the choice has settled).
                vc.this_rigidbody.isKinematic = true;
                // The three points are far apart over the field, at different heights.
                foreach (Vector3 at in new[] { new Vector3(4f, 212f, 4004f), new Vector3(-4700f, 60f, -4700f), new Vector3(-4600f, 380f, 4700f) })
                {
                    FlyTo(vc, at);
                    EngineLoop.RunFor(3f);
                    // From the follow camera, two presses reach the TV camera.
                    Rig.Press(InputId.Camera);
                    Rig.Press(InputId.Camera);
                    tv = FScenarioCameraController.instance.actualSelectedCamera;
                    Assert.Same(tv.thisCamera, GameController.actualGameCamera);
                    Vector3 seen = tv.thisCamera.WorldToViewportPoint(vc.this_transform.position);
                    // The chosen TV camera must see its target, have it within 1000 units in its
                    // relative z, and have it in front (viewport z above zero).
                    Assert.True(tv.target_isVisible && tv.targetRelativeInfo.z < 1000f && seen.z > 0f, "at " + at + " seen " + seen);
                    // It turns toward the vehicle, from its rest looking north.
                    float off = Vector3.Angle(tv.thisTransform.forward, vc.this_transform.position - tv.thisTransform.position);
                    EngineLoop.RunFor(1f);
                    float nowOff = Vector3.Angle(tv.thisTransform.forward, vc.this_transform.position - tv.thisTransform.position);
                    // Within one second the camera's aim must close in on the vehicle by more than
                    // one degree.
                    Assert.True(nowOff < off - 1f, "at " + at + " off " + off + " then " + nowOff);
                    // The third press returns to the follow camera, so the next point again
                    // reaches TV with two presses.
                    Rig.Press(InputId.Camera);
                }
            }
            finally
            {
                GameController.onCameraChange -= changes.Add;
            }
        }

        [Fact]
        public void InGameSetupRefusesALockedPlaneAndAsksFirstWhereTheScenarioForbidsSwitching()
        {
            VehicleController trainer = Flight.Play();
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
            Click(Button("GameGUI/UI Root/GameGUIPanel/SetupButton"));
            Click(Hud.inGameSetup.vehicleSelectButton);
            FGUIVehicleSelectPanel panel = (FGUIVehicleSelectPanel)Hud.inGameSetup.vehiclePanel.vehicleSelect;
            Assert.True(panel.actualStatus);

            ShowItem(panel, GameCatalogue.Glider);
            // The glider is not opened yet, so the button reads "Locked" and clicking it raises
            // the accept window.
            Assert.Equal("Locked", FGUIButton.GetText(panel.selectButton));
            Click(panel.selectButton);
            Assert.True(window.actualStatus);
            Assert.Equal("Item Locked", window.titleLabel.Text);
            Click(window.acceptButton);
            // Accepting the lock notice leaves the trainer in use.
            Assert.Same(trainer, GameController.localPlayer.actualVehicle);

            GliderOpened();
            // With the glider now open and switching forbidden, choosing it asks to reload the
            // game mode first.
            MainController.scenarioSettings.allowVehicleSwitch = false;
            Click(panel.selectButton);
            Assert.True(window.actualStatus);
            Assert.Equal("Re-Load game mode ?", window.titleLabel.Text);
            Click(window.cancelButton);
            // Cancelling the reload leaves the trainer in use.
            Assert.Same(trainer, GameController.localPlayer.actualVehicle);

            Click(panel.selectButton);
            Click(window.acceptButton);
            // After accepting the reload, a short run gives the switch time to finish before the
            // checks.
            EngineLoop.RunFor(0.1f);
            AssertFliesTheGlider(trainer);
        }

        [Fact]
        public void LeavingTheScenarioWarnsAndThenBringsThePilotBackHome()
        {
            VehicleController vc = Flight.Play();
            FGUIOUtOfScenarioScreen warning = (FGUIOUtOfScenarioScreen)Hud.outOfScenarioWarningPanel;
            // The vehicle is placed 300 units past the scenario's half size on x, at a height of
            // 300.
            FlyTo(vc, new Vector3(GameSceneBuilder.ScenarioHalfSize + 300f, 300f, 0f));
            EngineLoop.RunFor(1f);
            Assert.True(warning.actualStatus);
            // The warning shows its default text, and the static noise plays along with it.
            Assert.Equal(warning.defaultText, warning.warningLabel.Text);
            AudioSource noise = Rig.GuiSound(LoaderSceneBuilder.OutOfScenarioStatic);
            Assert.True(noise.isPlaying);

            // The warning closes by itself within the limit, and its noise stops with it.
            Assert.True(EngineLoop.RunUntil(() => !warning.actualStatus, 900));
            Assert.False(noise.isPlaying);
            // The vehicle is read again because the return home may hand the player a different
            // one.
            VehicleController back = GameController.localPlayer.actualVehicle;
            Assert.True(EngineLoop.RunUntil(() => (back.spawnTransform.position - Flight.HomeSpawn()).magnitude < 1f, 600));
            // Once back home, the returned vehicle has full health.
            Assert.Equal(back.maxHealth, back.actualHealth);
        }
    }
}
