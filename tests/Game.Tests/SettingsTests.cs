/*
 * Exercises the persistent GUI's general settings panel, with its audio, difficulty, video,
 * controls, general and scenario tabs, along with the menu's physics choice, the HUD's trim
 * screens and the streaming debug panel. Each test checks both the live effect on engine state and
 * the values stored through FPlayerPrefs. The nested Rig boots the game through GameHost into the
 * menu (InMenu) or on into a started game (InGame), finds the panel's parts once, and runs the
 * engine loop before each click it makes. Several tests reset the engine loop and boot again to
 * show that a setting comes back from what was stored. The constructor routes Unity's error log to
 * xUnit's output, and Dispose restores the MainController statics and scenario settings that tests
 * change.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Start;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Start.GameHost;

namespace Game.Tests
{
    public class SettingsTests : EngineTest
    {
        /// <summary>
        /// Unity errors and exceptions raised during a test are written here, so they appear with
        /// the xUnit result.
        /// </summary>
        readonly ITestOutputHelper output;
        /// <summary>
        /// Set only by the test that swaps MainController.scenarioSettings, so that Dispose can put
        /// the original back; when it is null there is nothing to restore.
        /// </summary>
        FScenarioSettings keptScenarioSettings;

        public SettingsTests(ITestOutputHelper output)
        {
            this.output = output;
            // The handler is added per test instance and removed in Dispose; the static event
            // would otherwise keep writing to the output helpers of tests that have already
            // finished.
            Application.logMessageReceived += Log;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= Log;
            // These statics outlive the test instance; UseAccelerometer sets hasAccellerometer and
            // the fallback test sets allowedDifficulties, so they are cleared here before the next
            // test.
            MainController.hasQualitySettingsPanelEnable = false;
            MainController.hasAccellerometer = false;
            MainController.allowedDifficulties = null;
            if (keptScenarioSettings != null)
            {
                MainController.scenarioSettings = keptScenarioSettings;
            }
            // The base Dispose runs last, after the statics and scenario settings are restored.
            base.Dispose();
        }

        void Log(string text, string stack, LogType type)
        {
            // Only errors and exceptions are echoed; warnings and plain logs are dropped.
            if (type == LogType.Exception || type == LogType.Error)
            {
                output.WriteLine(type + ": " + text + " " + stack);
            }
        }

        [Fact]
        public void SettingsHubOpensTheAudioTabSwitchesTabsAndSavesOnClose()
        {
            Rig s = Rig.InMenu();
            DemoScript.Begin(int.MaxValue);
            // The helicopter is chosen before the settings open, so the difficulty tab later shows
            // the helicopter's panel.
            DemoScript.Choose("PlayPanel", GameCatalogue.FreeFlight, vehicle: GameCatalogue.Heli);

            Rig.Click(s.MenuButton("SettingsButton"));

            // The hub opens on the audio tab, and from the menu the controls tab button is
            // inactive.
            Assert.True(s.panel.actualStatus);
            Assert.True(s.audio.actualStatus);
            Assert.False(s.panel.Button_Controls.gameObject.activeSelf);
            Rig.Click(s.panel.Button_Difficulty);
            Assert.True(s.difficulty.actualStatus);
            Assert.False(s.audio.actualStatus);
            // The helicopter chosen: the tab marks the preset clicked and tells what its stabilizer
            // does at it.
            Rig.Click(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Medium]);
            // The preset buttons are indexed by FDifficultyMode; Skip(1) leaves out the first
            // button, and of the remaining three only Medium, at index 1, is green.
            Assert.Equal(new Color32[] { Color.green, Color.gray, Color.gray }, s.difficulty.difficultyPresetsButtons.Skip(1).Select(b => b.NormalBackgroundColor));
            Assert.True(s.difficulty.heliDifficultyPanel.IsVisible);
            FGUIDifficultySettingDisp[] info = { s.difficulty.stabInfoDisplay, s.difficulty.inertiaInfoDisplay, s.difficulty.throttleInfoDisplay };
            Assert.Equal(new[] { "Attitude hold", "Speed damping", "Throttle" }, info.Select(d => d.topDispText.Text));
            Assert.Equal(new[] { "Strong: it levels itself slowly", "Light: it slows down a little by itself", "The stick sets the rotor's power" }, info.Select(d => d.mainText.Text));
            // Slider 40 out of 100 is stored as a volume of 0.4 when the panel closes.
            s.audio.masterVolumeSlider.Value = 40f;
            Rig.Click(s.close);

            Assert.False(s.panel.actualStatus);
            Assert.Equal(0.4f, FPlayerPrefs.GetFloat("GeneralVolume"), 3);
        }

        [Fact]
        public void AudioSlidersSetTheVolumesAndTheyAreSavedOnClose()
        {
            Rig s = Rig.InMenu();
            Rig.Click(s.MenuButton("SettingsButton"));

            // Each slider's 0 to 100 value becomes a 0 to 1 volume at once: master sets
            // AudioListener.volume, and the others set their audio layers' prototype volumes.
            s.audio.masterVolumeSlider.Value = 40f;
            s.audio.soundEffectsSlider.Value = 60f;
            s.audio.musicSlider.Value = 30f;
            s.audio.engineSlider.Value = 20f;

            Assert.Equal(0.4f, AudioListener.volume, 3);
            Assert.Equal(0.6f, FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).layerVolume, 3);
            // The servos have their own slider, which the effects slider leaves alone.
            Assert.Equal(1f, FMainAudioController.GetLayerPrototype(FAudioLayer.ServoMotors).layerVolume, 3);
            Assert.Equal(0.3f, FMainAudioController.GetLayerPrototype(FAudioLayer.Music).layerVolume, 3);
            Assert.Equal(0.2f, FMainAudioController.GetLayerPrototype(FAudioLayer.Engines).layerVolume, 3);
            // The music label shows the slider's value as a whole number.
            Assert.Equal("30", s.audio.musicLabel.Text);
            Rig.Click(s.close);
            // Closing stores master under GeneralVolume and each layer under LYS_ plus the layer's
            // name.
            Assert.Equal(0.4f, FPlayerPrefs.GetFloat("GeneralVolume"), 3);
            Assert.Equal(0.6f, FPlayerPrefs.GetFloat("LYS_Effects", false), 3);
            Assert.Equal(0.3f, FPlayerPrefs.GetFloat("LYS_Music", false), 3);
            Assert.Equal(0.2f, FPlayerPrefs.GetFloat("LYS_Engines", false), 3);

            EngineLoop.Reset();
            // The listener volume is set back to 1 after the reset, so reading 0.4 once the menu
            // has loaded shows that it came from the stored value.
            AudioListener.volume = 1f;
            s = Rig.InMenu();
            Assert.Equal(0.4f, AudioListener.volume, 3);
            Assert.Equal(0.3f, FMainAudioController.GetLayerPrototype(FAudioLayer.Music).layerVolume, 3);
            // Opened again, the effects slider takes its saved value and leaves the engines' alone.
            Rig.Click(s.MenuButton("SettingsButton"));
            Assert.Equal(0.2f, FMainAudioController.GetLayerPrototype(FAudioLayer.Engines).layerVolume, 3);
            // The engine slider shows 20 again, read back from the stored value.
            Assert.Equal(20f, s.audio.engineSlider.Value, 3);
        }

        [Fact]
        public void VideoQualityAndResolutionApplyAndComeBackAfterARestart()
        {
            // Quality starts at level 3, so the move to the last level on Apply can be seen.
            QualitySettings.SetQualityLevel(3);
            Rig s = Rig.InMenu();
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            Assert.True(s.video.actualStatus);

            s.video.resolutionDropdown.SelectedIndex = Array.FindIndex(Screen.resolutions, r => r.width == 1024 && r.height == 768);
            s.video.shadowDistance_slider.Value = 500f;
            // Apply sets the 1024x768 resolution and the shadow distance, and moves quality to the
            // last entry of QualitySettings.names.
            Rig.Click(s.video.applyButton);

            Assert.Equal(1024, Screen.width);
            Assert.Equal(768, Screen.height);
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            Assert.Equal(500f, QualitySettings.shadowDistance);
            Rig.Click(s.close);
            Assert.False(s.panel.actualStatus);
            // The settings and the video tab open again after a close.
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            Assert.True(s.video != null && s.video.actualStatus);
            Rig.Click(s.close);

            EngineLoop.Reset();
            // Resolution and quality are set away from the stored values before the next boot, so
            // the asserts after it show the restart restoring them.
            Screen.SetResolution(1280, 720, false);
            QualitySettings.SetQualityLevel(3);
            Rig.InMenu();
            Assert.Equal(1024, Screen.width);
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            Assert.Equal(500f, QualitySettings.shadowDistance);
        }

        [Fact]
        public void AKeyScannedForAnInputIsBoundAndTheBindingIsBackAfterARestart()
        {
            Rig s = Rig.InGame();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Rig.Click(s.mapInputsButton);
            Assert.Equal("Throttle", s.row.nameDisplay.Text);

            // The scan waits for a key: G is held for a single engine step and then released, and
            // the scan binds it as Throttle's positive key in the input manager.
            Rig.Click(s.scanButton);
            Input.SetKey(KeyCode.G, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.G, false);

            Assert.Equal("G", s.scanMap.positiveDisplay.Text);
            Assert.Equal(KeyCode.G, TeamUtility.IO.InputManager.GetAxisConfiguration("Throttle").positive);
            Rig.Click(s.close);

            EngineLoop.Reset();
            // After the reset, a first login is made before the binding is read, and the binding
            // is still G.
            Rig.InMenu().LogIn();
            Assert.Equal(KeyCode.G, TeamUtility.IO.InputManager.GetAxisConfiguration("Throttle").positive);
        }

        [Fact]
        public void ControlModeChosenInTheControlsTabMovesTheSticksAndIsSavedForTheVehicle()
        {
            Rig s = Rig.InGame();
            FRCControlModeHandler sticks = GameController.sceneGUIController.controlModeHandler;
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Assert.True(s.controlMode.actualStatus);

            // The first mode button gives Mode1: pitch on the left stick's vertical axis and
            // throttle on the right's.
            Rig.Click(s.controlMode.controlModeButtons[0]);

            Assert.Equal(FRCControlMode.Mode1, GameController.actualControlMode);
            Assert.Equal(InputId.Pitch, sticks.leftStick.inputIdY);
            Assert.Equal(InputId.Throttle, sticks.rightStick.inputIdY);
            Assert.Equal("Pitch", s.controlMode.leftStick_ver.Text);
            // The mode is stored per vehicle under CM_V_ plus the vehicle's name, one above the
            // enum value, so the read subtracts 1: Mode1 is read back after taking 1 from the
            // stored number.
            Assert.Equal(FRCControlMode.Mode1, (FRCControlMode)(FPlayerPrefs.GetInt("CM_V_" + GameCatalogue.Vehicle) - 1));
        }

        [Fact]
        public void AccelerometerModesAreSavedAndItsSensitivityAndCalibrationApply()
        {
            Rig s = Rig.InGame();
            // With the handler added before the settings open, the accelerometer panel is active
            // on the controls tab.
            FAccelerometerHandler tilt = s.UseAccelerometer();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Assert.True(s.accelerometer.actualStatus);

            s.accelerometer.accelerometerStatus.IsChecked = true;
            s.accelerometer.bankMode.IsChecked = true;
            s.accelerometer.accelCameraMode.IsChecked = true;
            // Sensitivity 50 on the slider becomes 0.5 on the handler.
            s.accelerometer.sensibilitySlider.Value = 50f;
            Input.SetAcceleration(new Vector3(0.1f, -0.2f, -0.9f));
            // Calibrate takes the acceleration present at the click as the handler's calibration
            // vector.
            Rig.Click(s.accelerometer.transform.Find("CalibrateButton").GetComponent<dfButton>());

            // The checkboxes end as main mode Camera and X mode Bank, with the AccCNT flag off and
            // AccCAM on.
            Assert.Equal(AccelMainMode.Camera, (AccelMainMode)FPlayerPrefs.GetInt("AccMM", true, true));
            Assert.False(FPlayerPrefs.GetBool("AccCNT", true, true));
            Assert.True(FPlayerPrefs.GetBool("AccCAM", true, true));
            Assert.Equal(AccelModeX.Bank, (AccelModeX)FPlayerPrefs.GetInt("AccXM", true, true));
            Assert.Equal(0.5f, tilt.sensibility);
            Assert.Equal(new Vector3(0.1f, -0.2f, -0.9f), tilt.calVector);
        }

        [Fact]
        public void TrimsAndACustomRateSetOnTheTrimScreensAreSavedForTheVehicle()
        {
            Rig s = Rig.InGame();
            FGUITrimInterfaceController trims = Rig.Hud<FGUITrimInterfaceController>("TrimInterface");
            dfButton trimButton = trims.transform.Find("TrimButton").GetComponent<dfButton>();
            dfButton pitchUp = trims.verticalTrimScreens[1].transform.Find("IncreaseButton").GetComponent<dfButton>();
            // The trainer's own rates, not the input controller's defaults.
            FVehicleInputRates rates = GameController.localPlayer.actualVehicle.GetComponent<FVehicleInputRates>();
            FInputRCRates low = rates.lowRate;

            // Two increases on the first screen give a pitch trim of 0.02, so 0.01 each; after the
            // second trim button click, one increase raises the pitch rate by 0.05 and marks the
            // rate custom, shown as C.
            Rig.Click(trimButton);
            Rig.Click(pitchUp);
            Rig.Click(pitchUp);
            Rig.Click(trimButton);
            Rig.Click(pitchUp);

            Assert.Equal("C", trims.inputRateButton.Text);
            // The raised pitch rate is stored for the vehicle under _pI_s at once; roll, left
            // alone, keeps the low rate under _bI_s.
            Assert.Equal(low.pitchRate + 0.05f, MainController.inputController.GetInput(InputId.Pitch).userSensibility, 3);
            Assert.Equal(low.pitchRate + 0.05f, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_pI_s", true, true), 3);
            Assert.Equal(low.rollRate, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_bI_s", true, true), 3);
            // The pitch trim is read after a third trim button click.
            Rig.Click(trimButton);
            Assert.Equal(0.02f, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_pI_t", true, true), 3);
            // The rate button steps from custom to low, shown as 1, and then to medium; each step
            // sets the pitch sensibility to that rate's pitch value, and the rate chosen is stored
            // under _ir_.
            Rig.Click(trims.inputRateButton);
            Assert.Equal("1", trims.inputRateButton.Text);
            Assert.Equal(low.pitchRate, MainController.inputController.GetInput(InputId.Pitch).userSensibility, 3);
            Assert.Equal(FInputController.InputRateType.Low, (FInputController.InputRateType)FPlayerPrefs.GetInt(GameCatalogue.Vehicle + "_ir_"));
            Rig.Click(trims.inputRateButton);
            Assert.Equal(rates.medRate.pitchRate, MainController.inputController.GetInput(InputId.Pitch).userSensibility, 3);
        }

        [Fact]
        public void RealisticOrArcadePhysicsAndTheDifficultyPresetChosenInTheMenuAreSaved()
        {
            Rig s = Rig.InMenu();
            FGameGUI_Menu_GameModeSelect_rcp modes = s.ToGameModePanel();

            // Realistic stores AcMd as false and gives its button the selected colour.
            Rig.Click(modes.realisticModeButton);
            Assert.False(FPlayerPrefs.GetBool("AcMd"));
            Assert.Equal(modes.selectedDifficultyPresetsButtonsColor, (Color)modes.realisticModeButton.NormalBackgroundColor);
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Difficulty);
            // Pro chosen in the settings becomes both the actual difficulty and the df_def
            // default; the Beginner preset button is hidden here.
            Rig.Click(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Pro]);
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
            Assert.Equal(FDifficultyMode.Pro, (FDifficultyMode)FPlayerPrefs.GetInt("df_def"));
            Assert.False(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Beginner].gameObject.activeSelf);
            Rig.Click(s.close);

            // Arcade sets the difficulty to Advanced but leaves the stored df_def at Pro.
            Rig.Click(modes.arcadeModeButton);
            Assert.True(FPlayerPrefs.GetBool("AcMd"));
            Assert.Equal(modes.selectedDifficultyPresetsButtonsColor, (Color)modes.arcadeModeButton.NormalBackgroundColor);
            Assert.Equal(FDifficultyMode.Advanced, MainController.actualDifficulty);
            Assert.Equal(FDifficultyMode.Pro, (FDifficultyMode)FPlayerPrefs.GetInt("df_def"));

            // Back to realistic and a restart: the Pro preset saved for it comes back.
            Rig.Click(modes.realisticModeButton);
            EngineLoop.Reset();
            Rig.InMenu();
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
        }

        [Fact]
        public void ArcadeModeSwitchesTheFlightAndGravityAndKeepsTheVehicleDifficultyUnsaved()
        {
            Rig s = Rig.InGame();
            DifficultySettings_panel difficulty = Rig.Hud<DifficultySettings_panel>("DifficultyPanel");
            VehicleController plane = GameController.localPlayer.actualVehicle;
            SceneControllerGame scene = UnityEngine.Object.FindObjectOfType<SceneControllerGame>();

            // SetArcadePhysics changes the vehicle's flag and the scene's gravity together, at
            // once.
            MainController.SetArcadePhysics(true);
            Assert.True(plane.arcadePhysics);
            Assert.Equal(scene.arcadeModeGravity, Physics.gravity);
            Rig.Click(difficulty.difficultyButtons[(int)FDifficultyMode.Pro]);
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
            // In arcade mode the vehicle's difficulty is not stored under df_ plus its name; after
            // the switch back to realistic it is.
            Assert.False(FPlayerPrefs.HasKey("df_" + GameCatalogue.Vehicle));

            MainController.SetArcadePhysics(false);
            Assert.False(plane.arcadePhysics);
            Assert.Equal(scene.realisticModeGravity, Physics.gravity);
            Rig.Click(difficulty.difficultyButtons[(int)FDifficultyMode.Beginner]);
            Assert.Equal(FDifficultyMode.Beginner, (FDifficultyMode)FPlayerPrefs.GetInt("df_" + GameCatalogue.Vehicle));
        }

        [Fact]
        public void ADifficultyNotAllowedFallsBackToTheNearestAllowedOne()
        {
            // Pro is not allowed here; of Beginner and Medium, Medium is the nearer, so it is
            // chosen.
            MainController.allowedDifficulties = new[] { FDifficultyMode.Beginner, FDifficultyMode.Medium };
            MainController.actualDifficulty = FDifficultyMode.Pro;
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Medium, MainController.actualDifficulty);

            // With Pro as the only allowed mode, the Medium set before becomes Pro.
            MainController.allowedDifficulties = new[] { FDifficultyMode.Pro };
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);

            // Pro is allowed in this set, so it stays.
            MainController.allowedDifficulties = new[] { FDifficultyMode.Advanced, FDifficultyMode.Pro };
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
        }

        [Fact]
        public void UnitsAndCameraPreferencesAreSavedAndTheDisplaysFollowTheUnits()
        {
            Rig s = Rig.InGame();
            FGUISpeedDisplay speed = GameController.sceneGUIController.speedDisplay;
            s.OpenFromPauseMenu("SettingsButton");
            FGUISettings_General general = s.general;
            FGameCameraFollow follow = (FGameCameraFollow)GameController.actualFCamera;

            // The drop-down index is the GeneralUnitSystem value.
            general.unitSystemDropDown.SelectedIndex = (int)GeneralUnitSystem.Imperial;
            // Slider 0.5 is stored as 275 under FCamGroundMinFovDist, and its display ends in Ft
            // once imperial units are chosen.
            general.groundCamera_fovDistanceStart_slider.Value = 0.5f;
            general.fpvFov_slider.Value = 90f;
            Assert.Equal(90f, GameController.actualGameCamera.fieldOfView);
            // Unchecking bank sets ignoreBankMode and checking clears it; FCamBank is stored as
            // true at the end.
            general.followCameraBank_checkbox.IsChecked = false;
            Assert.True(follow.ignoreBankMode);
            general.followCameraBank_checkbox.IsChecked = true;
            Assert.False(follow.ignoreBankMode);
            general.alwaysSunnyCheckbox.IsChecked = true;

            Assert.Equal(GeneralUnitSystem.Imperial, (GeneralUnitSystem)FPlayerPrefs.GetInt("GUS_"));
            Assert.Equal("MPH", speed.speedUnitDisplay.Text);
            // 10 m is shown as 32.81 ft, about 10 times 3.281.
            Assert.Equal(32.81f, FUnitConverter.ConvertMeasureToUser(10f), 2);
            Assert.EndsWith("Ft", general.groundCamera_fovDistance_display.Text);
            Assert.Equal(275f, FPlayerPrefs.GetFloat("FCamGroundMinFovDist", false), 2);
            Assert.Equal(90f, FPlayerPrefs.GetFloat("FCamFpvFov"));
            Assert.True(FPlayerPrefs.GetBool("FCamBank"));
            Assert.True(FPlayerPrefs.GetBool("ASnnM_"));

            // The speed display's mode is saved as the value it reads back (0 ground, 1 air).
            for (int i = 0; i < 2; i++)
            {
                speed.SwitchMode();
                Assert.Equal((int)speed.speedType, FPlayerPrefs.GetInt("Sp_dis", true));
            }
        }

        [Fact]
        public void TimeOfDayAndWindSetInTheScenarioTabApplyToTheSkyAndTheWind()
        {
            Rig s = Rig.InGame();
            TOD_Sky sky = UnityEngine.Object.FindObjectOfType<TOD_Sky>();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Scenario);
            Assert.True(s.timePanel.actualStatus);

            // The time fields take effect on close, so the sky's hour, month, latitude and
            // longitude are read only after closing.
            s.timePanel.hour_in.Text = "18";
            s.timePanel.month_in.Text = "9";
            s.timePanel.lat_in.Text = "45";
            s.timePanel.lon_in.Text = "-120";
            s.scenario.windStrengthSlider.Value = 50f;
            s.scenario.windDirectionSlider.Value = 25f;
            // Wind strength 50 gives half of maxWindSpeedMs; direction 25 gives 90 degrees, that
            // is 25/100 of 360.
            Assert.Equal(0.5f * WeatherController._instance.maxWindSpeedMs, WeatherController._instance.windSpeed_ms, 3);
            Assert.Equal(90f, WeatherController._instance.windSettings.windDirection, 3);
            Rig.Click(s.close);

            Assert.Equal(18, Mathf.FloorToInt(sky.Cycle.Hour));
            Assert.Equal(9, sky.Cycle.Month);
            Assert.Equal(45f, sky.World.Latitude);
            Assert.Equal(-120f, sky.World.Longitude);
        }

        [Fact]
        public void AScenarioThatForbidsDaytimeChangesGraysTheTimePanelAndIgnoresItsEdits()
        {
            Rig s = Rig.InGame();
            TOD_Sky sky = UnityEngine.Object.FindObjectOfType<TOD_Sky>();
            keptScenarioSettings = MainController.scenarioSettings;
            // The copy turns off daytime changes; the original is kept so that Dispose restores
            // it.
            MainController.scenarioSettings = new FScenarioSettings(keptScenarioSettings) { allowDaytimeChange = false };
            int hour = Mathf.FloorToInt(sky.Cycle.Hour);
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Scenario);

            Assert.False(s.timePanel.hour_in.AcceptsUserInput);
            // The hour typed is six hours on, wrapped at 24, so it always differs from the current
            // hour, yet the sky keeps the old one.
            s.timePanel.hour_in.Text = ((hour + 6) % 24).ToString();
            Rig.Click(s.close);

            Assert.Equal(hour, Mathf.FloorToInt(sky.Cycle.Hour));
        }

        [Fact]
        public void StreamingSettingsEditedInTheDebugPanelApplyToTheStreamers()
        {
            Rig s = Rig.InGame();
            FUnityTerrainRoot terrain = UnityEngine.Object.FindObjectOfType<FUnityTerrainRoot>();
            FGridStreamer trees = FGridStreamer.GetStreamer(GameSceneBuilder.MainStreamer);
            FGUI_StreamingSettingsPanel panel = Rig.Hud<FGUI_StreamingSettingsPanel>("StreamingSettings");
            Rig.Click(panel.transform.parent.Find("StreamingSettingsButton").GetComponent<dfButton>());
            // A single streamer row shows, at view distance 1, and the LOD1 field shows 2.
            FGUI_GridStreamer_settings row = Assert.Single(panel.streamersSettings);
            Assert.Equal("1", row.viewDistance_in.Text);
            Assert.Equal("2", panel.viewDistanceLod1_in.Text);

            row.viewDistance_in.Text = "3";
            // The row's batch field gets text that is not a number; after Apply the streamer's
            // lodLoadBatchLength is still 2.
            row.loadBatchLength_in.Text = "many";
            panel.loadbatchLength_in.Text = "5";
            panel.terrainDetailViewDistance_in.Text = "120";
            panel.wantedFPS_in.Text = "30";
            panel.vSync_in.Text = "0";
            // Apply writes every field at once: radius 3 to the tree streamer's first LOD, batch
            // length 5 to the terrain grid streamer, 120 to the first runtime LOD's detail
            // distance, a target frame rate of 30 and vSync 0.
            Rig.Click(panel.transform.Find("ApplyButton").GetComponent<dfButton>());

            Assert.Equal(3, trees.lodRadius[0]);
            Assert.Equal(2, trees.lodLoadBatchLength);
            Assert.Equal(5, FUnityTerrainGridStreamer.instance.lodLoadBatchLength);
            Assert.Equal(120f, terrain.runtimeLodSettings[0].detailObjectDistance);
            Assert.Equal(30, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
        }

        [Fact]
        public void UnappliedVideoChangesAreUndoneByRevertAndOfferedWhenTheSettingsClose()
        {
            Screen.SetResolution(1280, 720, false);
            Rig s = Rig.InMenu();
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            // current is the drop-down index of the 1280x720 resolution set before boot; small is
            // the first resolution 800 pixels wide.
            int current = s.video.resolutionDropdown.SelectedIndex;
            int small = Array.FindIndex(Screen.resolutions, r => r.width == 800);

            s.video.resolutionDropdown.SelectedIndex = small;
            // Revert puts the drop-down back and turns off the Apply button.
            Rig.Click(s.video.revertButton);
            Assert.Equal(current, s.video.resolutionDropdown.SelectedIndex);
            Assert.False(s.video.applyButton.AcceptsUserInput);

            s.video.resolutionDropdown.SelectedIndex = small;
            // Closing with a change not yet applied asks in the accept window while the screen is
            // still 1280 wide; accepting applies the 800-wide resolution and closes the settings.
            Rig.Click(s.close);
            FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
            Assert.True(window.actualStatus);
            Assert.Equal("Apply current settings?", window.mainLabel.Text);
            Assert.Equal(1280, Screen.width);
            Rig.Click(window.acceptButton);

            Assert.Equal(800, Screen.width);
            Assert.False(s.panel.actualStatus);
        }

        [Fact]
        public void ThePauseMenuDifficultyButtonOpensTheDifficultyTabAndTheSettingsReopenOnTheLastTab()
        {
            Rig s = Rig.InGame();

            // The pause menu's difficulty button opens the difficulty tab directly, and in game
            // the Beginner preset is shown.
            s.OpenFromPauseMenu("DifficultyButton");
            Assert.True(s.difficulty.actualStatus);
            Assert.False(s.audio.actualStatus);
            Assert.True(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Beginner].gameObject.activeSelf);
            // The plane flown: its panel shows what the preset clicked does to it.
            Rig.Click(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Pro]);
            Assert.True(s.difficulty.planeDifficultyPanel.IsVisible && !s.difficulty.heliDifficultyPanel.IsVisible);
            // Pro shows only the fourth mode display, and it holds two settings.
            Assert.Equal(new[] { false, false, false, true }, s.difficulty.planeDifficultyModeDisplays.Select(d => d.IsVisible));
            Assert.Equal(new[] { "Full: the sticks give all of their throw", "Off: it makes no correction" },
                s.difficulty.planeDifficultyModeDisplays[(int)FDifficultyMode.Pro].GetComponentsInChildren<FGUIDifficultySettingDisp>().Select(d => d.mainText.Text));
            // The settings reopen on the controls tab, the last one shown before they closed.
            Rig.Click(s.panel.Button_Controls);
            Rig.Click(s.close);
            Rig.Click(GameObject.Find("GameGUI/UI Root/PausePanel/SettingsButton").GetComponent<dfButton>());

            Assert.True(s.controls.actualStatus);
            Assert.False(s.difficulty.actualStatus);
        }

        [Fact]
        public void AKeyScanThatTimesOutKeepsTheBindingAndBackspaceClearsIt()
        {
            Rig s = Rig.InGame();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Rig.Click(s.mapInputsButton);
            TeamUtility.IO.AxisConfiguration throttle = TeamUtility.IO.InputManager.GetAxisConfiguration("Throttle");
            // A known key is set first, so that the timeout can be seen to leave it in place.
            throttle.positive = KeyCode.W;

            Rig.Click(s.scanButton);
            // Running past scanLockResetTime with no key pressed ends the scan and clears
            // scanLock.
            EngineLoop.RunFor(s.scanMap.scanLockResetTime + 0.5f);
            Assert.Equal(KeyCode.W, throttle.positive);
            Assert.False(s.scanMap.scanLock);

            Rig.Click(s.scanButton);
            // Backspace during a scan clears the binding to KeyCode.None.
            Input.SetKey(KeyCode.Backspace, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Backspace, false);
            Assert.Equal(KeyCode.None, throttle.positive);
        }

        /// <summary>
        /// The game started as the Start program starts it, and the parts of the persistent GUI's
        /// general settings panel the tests use.
        /// </summary>
        sealed class Rig
        {
            /// <summary>
            /// Every field is found once in the constructor from the panel passed in; the tests
            /// make a new Rig after each engine reset.
            /// </summary>
            public readonly FGUIGeneralSettingsPanel panel;
            public readonly dfButton close;
            public readonly FGUIAudioSettings audio;
            public readonly FGUISettings_Difficulty difficulty;
            public readonly FGUIVideoSettings video;
            public readonly FGUIControlsSettings controls;
            public readonly dfButton mapInputsButton;
            public readonly FGUI_SingleInputController row;
            public readonly FGUI_SingleInputMap scanMap;
            public readonly dfButton scanButton;
            public readonly ControlMode_panel controlMode;
            public readonly AccellerometerSettings_panel accelerometer;
            public readonly FGUISettings_General general;
            public readonly FGUISettings_Scenario scenario;
            public readonly FGUITimePanel timePanel;

            Rig(FGUIGeneralSettingsPanel panel)
            {
                this.panel = panel;
                close = panel.transform.Find("CloseButton").GetComponent<dfButton>();
                audio = panel.audioSettingsPanel;
                // The general settings panel is found among the audio tab's children rather than
                // through a field of the main panel.
                general = audio.GetComponentInChildren<FGUISettings_General>();
                difficulty = panel.difficultySettingsPanel;
                video = panel.videoSettingsPanel;
                controls = panel.controlsSettingsPanel;
                mapInputsButton = controls.transform.Find("MapInputsButton").GetComponent<dfButton>();
                // Only the Throttle row is used; its advanced map panel holds the scan button.
                row = controls.inputMapPanel.transform.Find("ThrottleRow").GetComponent<FGUI_SingleInputController>();
                scanMap = row.inputTypePanel.advancedButtonMap_panel;
                scanButton = scanMap.transform.Find("ScanButton").GetComponent<dfButton>();
                controlMode = controls.controlModePanel;
                accelerometer = (AccellerometerSettings_panel)controls.accelerometerSettings;
                scenario = panel.scenarioSettingsPanel;
                timePanel = (FGUITimePanel)scenario.timeOfDayPanel;
            }

            public static Rig InMenu()
            {
                UseProjectResources();
                GameHost.Boot();
                // Waits for the menu scene and a logged-in account, then runs half a second more
                // before the panel's parts are read.
                Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == GameHost.MenuScene && FAccountsManager.sharedManager.CurrentAccount != null, 3000));
                EngineLoop.RunFor(0.5f);
                return new Rig(MainController.persistantGUI.fGUIGeneralSettingsPanel);
            }

            /// <summary>
            /// The project's Resources folder, also when the tests run from a copy of their build.
            /// </summary>
            static void UseProjectResources([CallerFilePath] string source = "")
            {
                if (Resources.rootPath == null)
                {
                    // CallerFilePath supplies this source file's path as it was at compile time;
                    // the root is resolved two folders up from it, then into
                    // 002_FTerrain/Resources, and is only set when no root is set yet.
                    Resources.rootPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "002_FTerrain", "Resources"));
                }
            }

            /// <summary>
            /// The game reached as a user reaches it: single player, the menu's choices taken with Next,
            /// Play, and the game mode's start panel's Play.
            /// </summary>
            public static Rig InGame()
            {
                Rig s = InMenu();
                FGameGUIControllerMenu menu = GameController.menuGUIController;
                Click(GameObject.Find("MenuGUI/UI Root/FirstPanel/SinglePlayerButton").GetComponent<dfButton>());
                // At most eight panels are passed: each pass waits for the current panel to be
                // active, stops on PlayPanel and otherwise clicks Next.
                for (int i = 0; i < 8; i++)
                {
                    Assert.True(EngineLoop.RunUntil(() => menu.actualPanel != null && menu.actualPanel.actualStatus, 3000));
                    if (menu.actualPanel.name == "PlayPanel")
                    {
                        break;
                    }
                    Click(s.MenuButton("NextButton"));
                }
                Click(GameObject.Find("MenuGUI/UI Root/PlayPanel/PlayButton").GetComponent<dfButton>());
                // After Play, waits for the game scene's pause menu to show in game-mode start
                // mode, since its Play button is what starts the game.
                Assert.True(EngineLoop.RunUntil(() => MainController.actualSceneType == FSceneType.GameScene && GameController.sceneGUIController != null
                    && GameController.sceneGUIController.pauseMenu.gameModeStartMode && GameController.sceneGUIController.pauseMenu.actualStatus, 5000));
                Click(GameController.sceneGUIController.pauseMenu.playButton);
                Assert.True(EngineLoop.RunUntil(() => GameController.gameMode.gameStarted, 3000));
                return s;
            }

            /// <summary>
            /// A device with an accelerometer (FDeviceInfo.hasAccelereromter) and the tilt handler its
            /// input controller carries.
            /// </summary>
            public FAccelerometerHandler UseAccelerometer()
            {
                MainController.hasAccellerometer = true;
                // The handler is added to the input controller's object and becomes its
                // accelHandler; Dispose clears hasAccellerometer again.
                return MainController.inputController.accelHandler = Add<FAccelerometerHandler>(MainController.inputController.gameObject);
            }

            /// <summary>
            /// A part of the game scene's HUD.
            /// </summary>
            public static T Hud<T>(string name) where T : Component
            {
                return GameObject.Find("GameGUI/UI Root/GameGUIPanel/" + name).GetComponent<T>();
            }

            /// <summary>
            /// The HUD's pause button, then the pause menu's button.
            /// </summary>
            public void OpenFromPauseMenu(string button)
            {
                Click(GameObject.Find("GameGUI/UI Root/GameGUIPanel/PauseButton").GetComponent<dfButton>());
                // The pause menu's button is clicked only once the game is paused and the menu is
                // active.
                Assert.True(EngineLoop.RunUntil(() => GameController.gamePaused && GameController.sceneGUIController.pauseMenu.actualStatus, 3000));
                Click(GameObject.Find("GameGUI/UI Root/PausePanel/" + button).GetComponent<dfButton>());
            }

            /// <summary>
            /// The first login, as a user makes it: a pilot name in the login panel.
            /// </summary>
            public void LogIn()
            {
                FGUILoginPanel login = MainController.persistantGUI.loginPanel;
                Assert.True(EngineLoop.RunUntil(() => login.actualStatus && login.first, 3000));
                login.usernameFirstTime_textBox.Text = "Pilot";
                Click(login.loginButton);
                FGUIGeneralAcceptWindow window = MainController.persistantGUI.acceptWindow;
                // Any accept window that shows during the login is accepted, until the account is
                // no longer the default one and no login is in progress.
                Assert.True(EngineLoop.RunUntil(() =>
                {
                    if (window.actualStatus)
                    {
                        window.acceptButton.DoClick();
                    }
                    return !FAccountsManager.sharedManager.CurrentAccount.IsDefaultAccount && !FAccountsManager.sharedManager.IsProcessingAccountLogin;
                }, 3000));
            }

            /// <summary>
            /// Single player, then Next until the game mode panel shows.
            /// </summary>
            public FGameGUI_Menu_GameModeSelect_rcp ToGameModePanel()
            {
                FGameGUI_Menu_GameModeSelect_rcp modes = GameObject.Find("MenuGUI/UI Root/GameModePanel").GetComponent<FGameGUI_Menu_GameModeSelect_rcp>();
                Click(GameObject.Find("MenuGUI/UI Root/FirstPanel/SinglePlayerButton").GetComponent<dfButton>());
                FGameGUIControllerMenu menu = GameController.menuGUIController;
                // Up to five panels are passed; the loop stops as soon as the mode panel is
                // active, and Next is clicked only on other panels.
                for (int i = 0; i < 5 && !modes.actualStatus; i++)
                {
                    Assert.True(EngineLoop.RunUntil(() => menu.actualPanel != null && menu.actualPanel.actualStatus, 3000));
                    if (menu.actualPanel != modes)
                    {
                        Click(MenuButton("NextButton"));
                    }
                }
                Assert.True(modes.actualStatus);
                return modes;
            }

            public dfButton MenuButton(string name)
            {
                return GameObject.Find("MenuGUI/UI Root/GeneralButtons/" + name).GetComponent<dfButton>();
            }

            public static void Click(dfControl button)
            {
                // Each click first runs the loop for 0.4 s, so transitions from earlier clicks can
                // finish; a DoClick that returns false fails the test with the button's name.
                EngineLoop.RunFor(0.4f);
                Assert.True(button.DoClick(), "cannot click " + button.name);
            }
        }
    }
}
