using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;
using Start;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using static Start.GameHost;

namespace Game.Tests
{
    public class SettingsTests : EngineTest
    {
        readonly ITestOutputHelper output;
        FScenarioSettings keptScenarioSettings;

        public SettingsTests(ITestOutputHelper output)
        {
            this.output = output;
            Application.logMessageReceived += Log;
        }

        public override void Dispose()
        {
            Application.logMessageReceived -= Log;
            MainController.hasQualitySettingsPanelEnable = false;
            MainController.hasAccellerometer = false;
            MainController.allowedDifficulties = null;
            if (keptScenarioSettings != null)
            {
                MainController.scenarioSettings = keptScenarioSettings;
            }
            base.Dispose();
        }

        void Log(string text, string stack, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                output.WriteLine(type + ": " + text + " " + stack);
            }
        }

        [Fact]
        public void SettingsHubOpensTheAudioTabSwitchesTabsAndSavesOnClose()
        {
            Rig s = Rig.InMenu();

            Rig.Click(s.MenuButton("SettingsButton"));

            Assert.True(s.panel.actualStatus);
            Assert.True(s.audio.actualStatus);
            Assert.False(s.panel.Button_Controls.gameObject.activeSelf);
            Rig.Click(s.panel.Button_Difficulty);
            Assert.True(s.difficulty.actualStatus);
            Assert.False(s.audio.actualStatus);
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

            s.audio.masterVolumeSlider.Value = 40f;
            s.audio.soundEffectsSlider.Value = 60f;
            s.audio.musicSlider.Value = 30f;
            s.audio.engineSlider.Value = 20f;

            Assert.Equal(0.4f, AudioListener.volume, 3);
            Assert.Equal(0.6f, FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).layerVolume, 3);
            Assert.Equal(0.6f, FMainAudioController.GetLayerPrototype(FAudioLayer.ServoMotors).layerVolume, 3);
            Assert.Equal(0.3f, FMainAudioController.GetLayerPrototype(FAudioLayer.Music).layerVolume, 3);
            Assert.Equal(0.2f, FMainAudioController.GetLayerPrototype(FAudioLayer.Engines).layerVolume, 3);
            Assert.Equal("30", s.audio.musicLabel.Text);
            Rig.Click(s.close);
            Assert.Equal(0.4f, FPlayerPrefs.GetFloat("GeneralVolume"), 3);
            Assert.Equal(0.6f, FPlayerPrefs.GetFloat("LYS_Effects", false), 3);
            Assert.Equal(0.3f, FPlayerPrefs.GetFloat("LYS_Music", false), 3);
            Assert.Equal(0.2f, FPlayerPrefs.GetFloat("LYS_Engines", false), 3);

            EngineLoop.Reset();
            AudioListener.volume = 1f;
            Rig.InMenu();
            Assert.Equal(0.4f, AudioListener.volume, 3);
            Assert.Equal(0.3f, FMainAudioController.GetLayerPrototype(FAudioLayer.Music).layerVolume, 3);
        }

        [Fact]
        public void VideoQualityAndResolutionApplyAndComeBackAfterARestart()
        {
            QualitySettings.SetQualityLevel(3);
            Rig s = Rig.InMenu();
            MainController.hasQualitySettingsPanelEnable = true;
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            Assert.True(s.video.actualStatus);

            s.video.resolutionDropdown.SelectedIndex = Array.FindIndex(Screen.resolutions, r => r.width == 1024 && r.height == 768);
            s.video.shadowDistance_slider.Value = 500f;
            Rig.Click(s.video.applyButton);

            Assert.Equal(1024, Screen.width);
            Assert.Equal(768, Screen.height);
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            Assert.Equal(500f, QualitySettings.shadowDistance);
            Rig.Click(s.close);
            Assert.False(s.panel.actualStatus);
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            Assert.True(s.video != null && s.video.actualStatus);
            Rig.Click(s.close);

            EngineLoop.Reset();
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

            Rig.Click(s.scanButton);
            Input.SetKey(KeyCode.G, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.G, false);

            Assert.Equal("G", s.scanMap.positiveDisplay.Text);
            Assert.Equal(KeyCode.G, TeamUtility.IO.InputManager.GetAxisConfiguration("Throttle").positive);
            Rig.Click(s.close);

            EngineLoop.Reset();
            Rig.InMenu().LogIn();
            Assert.Equal(KeyCode.G, TeamUtility.IO.InputManager.GetAxisConfiguration("Throttle").positive);
        }

        [Fact]
        public void ControlModeChosenInTheControlsTabMovesTheSticksAndIsSavedForTheVehicle()
        {
            Rig s = Rig.InGame();
            FRCControlModeHandler sticks = s.AddStickHandler();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Assert.True(s.controlMode.actualStatus);

            Rig.Click(s.controlMode.controlModeButtons[0]);

            Assert.Equal(FRCControlMode.Mode1, GameController.actualControlMode);
            Assert.Equal(InputId.Pitch, sticks.leftStick.inputIdY);
            Assert.Equal(InputId.Throttle, sticks.rightStick.inputIdY);
            Assert.Equal("Pitch", s.controlMode.leftStick_ver.Text);
            Assert.Equal(FRCControlMode.Mode1, (FRCControlMode)(FPlayerPrefs.GetInt("CM_V_" + GameCatalogue.Vehicle) - 1));
        }

        [Fact]
        public void AccelerometerModesAreSavedAndItsSensitivityAndCalibrationApply()
        {
            Rig s = Rig.InGame();
            FAccelerometerHandler tilt = s.UseAccelerometer();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Controls);
            Assert.True(s.accelerometer.actualStatus);

            s.accelerometer.accelerometerStatus.IsChecked = true;
            s.accelerometer.bankMode.IsChecked = true;
            s.accelerometer.accelCameraMode.IsChecked = true;
            s.accelerometer.sensibilitySlider.Value = 50f;
            Input.SetAcceleration(new Vector3(0.1f, -0.2f, -0.9f));
            Rig.Click(s.accelerometer.transform.Find("CalibrateButton").GetComponent<dfButton>());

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
            FGUITrimInterfaceController trims = s.AddTrimScreens();
            dfButton trimButton = trims.transform.Find("TrimButton").GetComponent<dfButton>();
            dfButton pitchUp = trims.verticalTrimScreens[1].transform.Find("IncreaseButton").GetComponent<dfButton>();

            Rig.Click(trimButton);
            Rig.Click(pitchUp);
            Rig.Click(pitchUp);
            Rig.Click(trimButton);
            Rig.Click(pitchUp);

            Assert.Equal("C", trims.inputRateButton.Text);
            Assert.Equal(0.55f, MainController.inputController.GetInput(InputId.Pitch).userSensibility, 3);
            Assert.Equal(0.55f, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_pI_s", true, true), 3);
            Assert.Equal(0.5f, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_bI_s", true, true), 3);
            Rig.Click(trimButton);
            Assert.Equal(0.02f, FPlayerPrefs.GetFloat(GameCatalogue.Vehicle + "_pI_t", true, true), 3);
            Rig.Click(trims.inputRateButton);
            Assert.Equal("1", trims.inputRateButton.Text);
            Assert.Equal(0.5f, MainController.inputController.GetInput(InputId.Pitch).userSensibility, 3);
            Assert.Equal(FInputController.InputRateType.Low, (FInputController.InputRateType)FPlayerPrefs.GetInt(GameCatalogue.Vehicle + "_ir_"));
        }

        [Fact]
        public void RealisticOrArcadePhysicsAndTheDifficultyPresetChosenInTheMenuAreSaved()
        {
            Rig s = Rig.InMenu();
            FGameGUI_Menu_GameModeSelect_rcp modes = s.ToGameModePanel();

            Rig.Click(modes.realisticModeButton);
            Assert.False(FPlayerPrefs.GetBool("AcMd"));
            Assert.Equal(modes.selectedDifficultyPresetsButtonsColor, (Color)modes.realisticModeButton.NormalBackgroundColor);
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Difficulty);
            Rig.Click(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Pro]);
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
            Assert.Equal(FDifficultyMode.Pro, (FDifficultyMode)FPlayerPrefs.GetInt("df_def"));
            Assert.False(s.difficulty.difficultyPresetsButtons[(int)FDifficultyMode.Beginner].gameObject.activeSelf);
            Rig.Click(s.close);

            Rig.Click(modes.arcadeModeButton);
            Assert.True(FPlayerPrefs.GetBool("AcMd"));
            Assert.Equal(modes.selectedDifficultyPresetsButtonsColor, (Color)modes.arcadeModeButton.NormalBackgroundColor);
            Assert.Equal(FDifficultyMode.Advanced, MainController.actualDifficulty);
            Assert.Equal(FDifficultyMode.Pro, (FDifficultyMode)FPlayerPrefs.GetInt("df_def"));
        }

        [Fact]
        public void ArcadeModeSwitchesTheFlightAndGravityAndKeepsTheVehicleDifficultyUnsaved()
        {
            Rig s = Rig.InGame();
            DifficultySettings_panel difficulty = s.AddDifficultyPanel();
            VehicleController plane = GameController.localPlayer.actualVehicle;
            SceneControllerGame scene = UnityEngine.Object.FindObjectOfType<SceneControllerGame>();

            MainController.SetArcadePhysics(true);
            Assert.True(plane.arcadePhysics);
            Assert.Equal(scene.arcadeModeGravity, Physics.gravity);
            Rig.Click(difficulty.difficultyButtons[(int)FDifficultyMode.Pro]);
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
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
            MainController.allowedDifficulties = new[] { FDifficultyMode.Beginner, FDifficultyMode.Medium };
            MainController.actualDifficulty = FDifficultyMode.Pro;
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Medium, MainController.actualDifficulty);

            MainController.allowedDifficulties = new[] { FDifficultyMode.Pro };
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);

            MainController.allowedDifficulties = new[] { FDifficultyMode.Advanced, FDifficultyMode.Pro };
            MainController.ProcessDifficulty();
            Assert.Equal(FDifficultyMode.Pro, MainController.actualDifficulty);
        }

        [Fact]
        public void UnitsAndCameraPreferencesAreSavedAndTheDisplaysFollowTheUnits()
        {
            Rig s = Rig.InGame();
            FGUISpeedDisplay speed = s.AddSpeedDisplay();
            s.OpenFromPauseMenu("SettingsButton");
            FGUISettings_General general = s.general;

            general.unitSystemDropDown.SelectedIndex = (int)GeneralUnitSystem.Imperial;
            general.groundCamera_fovDistanceStart_slider.Value = 0.5f;
            general.fpvFov_slider.Value = 90f;
            general.followCameraBank_checkbox.IsChecked = true;
            general.alwaysSunnyCheckbox.IsChecked = true;

            Assert.Equal(GeneralUnitSystem.Imperial, (GeneralUnitSystem)FPlayerPrefs.GetInt("GUS_"));
            Assert.Equal("MPH", speed.speedUnitDisplay.Text);
            Assert.Equal(32.81f, FUnitConverter.ConvertMeasureToUser(10f), 2);
            Assert.EndsWith("Ft", general.groundCamera_fovDistance_display.Text);
            Assert.Equal(275f, FPlayerPrefs.GetFloat("FCamGroundMinFovDist", false), 2);
            Assert.Equal(90f, FPlayerPrefs.GetFloat("FCamFpvFov"));
            Assert.True(FPlayerPrefs.GetBool("FCamBank"));
            Assert.True(FPlayerPrefs.GetBool("ASnnM_"));
        }

        [Fact]
        public void TimeOfDayAndWindSetInTheScenarioTabApplyToTheSkyAndTheWind()
        {
            Rig s = Rig.InGame();
            TOD_Sky sky = s.AddSkyAndWeather();
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Scenario);
            Assert.True(s.timePanel.actualStatus);

            s.timePanel.hour_in.Text = "18";
            s.timePanel.month_in.Text = "9";
            s.scenario.windStrengthSlider.Value = 50f;
            s.scenario.windDirectionSlider.Value = 25f;
            Assert.Equal(0.5f * WeatherController._instance.maxWindSpeedMs, WeatherController._instance.windSpeed_ms, 3);
            Assert.Equal(90f, WeatherController._instance.windSettings.windDirection, 3);
            Rig.Click(s.close);

            Assert.Equal(18, Mathf.FloorToInt(sky.Cycle.Hour));
            Assert.Equal(9, sky.Cycle.Month);
        }

        [Fact]
        public void AScenarioThatForbidsDaytimeChangesGraysTheTimePanelAndIgnoresItsEdits()
        {
            Rig s = Rig.InGame();
            TOD_Sky sky = s.AddSkyAndWeather();
            keptScenarioSettings = MainController.scenarioSettings;
            MainController.scenarioSettings = new FScenarioSettings(keptScenarioSettings) { allowDaytimeChange = false };
            int hour = Mathf.FloorToInt(sky.Cycle.Hour);
            s.OpenFromPauseMenu("SettingsButton");
            Rig.Click(s.panel.Button_Scenario);

            Assert.False(s.timePanel.hour_in.AcceptsUserInput);
            s.timePanel.hour_in.Text = ((hour + 6) % 24).ToString();
            Rig.Click(s.close);

            Assert.Equal(hour, Mathf.FloorToInt(sky.Cycle.Hour));
        }

        [Fact]
        public void StreamingSettingsEditedInTheDebugPanelApplyToTheStreamers()
        {
            Rig s = Rig.InGame();
            FUnityTerrainRoot terrain;
            FGridStreamer trees = Rig.AddStreamedWorld(out terrain);
            FGUI_StreamingSettingsPanel panel = Rig.StreamingPanel();
            Rig.Click(panel.transform.parent.Find("StreamingSettingsButton").GetComponent<dfButton>());
            FGUI_GridStreamer_settings row = Assert.Single(panel.streamersSettings);
            Assert.Equal("1", row.viewDistance_in.Text);
            Assert.Equal("2", panel.viewDistanceLod1_in.Text);

            row.viewDistance_in.Text = "3";
            row.loadBatchLength_in.Text = "many";
            panel.loadbatchLength_in.Text = "5";
            panel.terrainDetailViewDistance_in.Text = "120";
            panel.wantedFPS_in.Text = "30";
            panel.vSync_in.Text = "0";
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
            MainController.hasQualitySettingsPanelEnable = true;
            Rig.Click(s.MenuButton("SettingsButton"));
            Rig.Click(s.panel.Button_Video);
            int current = s.video.resolutionDropdown.SelectedIndex;
            int small = Array.FindIndex(Screen.resolutions, r => r.width == 800);

            s.video.resolutionDropdown.SelectedIndex = small;
            Rig.Click(s.video.revertButton);
            Assert.Equal(current, s.video.resolutionDropdown.SelectedIndex);
            Assert.False(s.video.applyButton.AcceptsUserInput);

            s.video.resolutionDropdown.SelectedIndex = small;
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

            s.OpenFromPauseMenu("DifficultyButton");
            Assert.True(s.difficulty.actualStatus);
            Assert.False(s.audio.actualStatus);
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
            throttle.positive = KeyCode.W;

            Rig.Click(s.scanButton);
            EngineLoop.RunFor(s.scanMap.scanLockResetTime + 0.5f);
            Assert.Equal(KeyCode.W, throttle.positive);
            Assert.False(s.scanMap.scanLock);

            Rig.Click(s.scanButton);
            Input.SetKey(KeyCode.Backspace, true);
            EngineLoop.Step();
            Input.SetKey(KeyCode.Backspace, false);
            Assert.Equal(KeyCode.None, throttle.positive);
        }

        /// <summary>
        /// The game started as the Start program starts it, and the general settings panel's tabs built
        /// on the persistent GUI's settings panel as its prefab would hold them.
        /// </summary>
        sealed class Rig
        {
            public FGUIGeneralSettingsPanel panel;
            public dfButton close;
            public FGUIAudioSettings audio;
            public FGUISettings_Difficulty difficulty;
            public FGUIVideoSettings video;
            public FGUIControlsSettings controls;
            public dfButton mapInputsButton;
            public FGUI_SingleInputController row;
            public FGUI_SingleInputMap scanMap;
            public dfButton scanButton;
            public ControlMode_panel controlMode;
            public AccellerometerSettings_panel accelerometer;
            public FGUISettings_General general;
            public FGUISettings_Scenario scenario;
            public FGUITimePanel timePanel;

            public static Rig InMenu()
            {
                UseProjectResources();
                GameHost.Boot();
                Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == GameHost.MenuScene && FAccountsManager.sharedManager.CurrentAccount != null, 3000));
                EngineLoop.RunFor(0.5f);
                return EngineLoop.Build(() => Build(MainController.persistantGUI.fGUIGeneralSettingsPanel));
            }

            /// <summary>
            /// The project's Resources folder, also when the tests run from a copy of their build.
            /// </summary>
            static void UseProjectResources([CallerFilePath] string source = "")
            {
                if (Resources.rootPath == null)
                {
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
                return MainController.inputController.accelHandler = Add<FAccelerometerHandler>(MainController.inputController.gameObject);
            }

            /// <summary>
            /// The HUD's trim screens on the sticks, with the rate button, and the rates the input
            /// controller prefab holds (low, medium, high and the custom default).
            /// </summary>
            public FGUITrimInterfaceController AddTrimScreens()
            {
                FInputController input = MainController.inputController;
                input.defaultInputRates = new[] { Rate(FInputController.InputRateType.Low, 0.5f), Rate(FInputController.InputRateType.Med, 0.75f), Rate(FInputController.InputRateType.High, 1f) };
                input.defaultCustomInputRate = Rate(FInputController.InputRateType.Custom, 0.8f);
                input.customInputrate = Rate(FInputController.InputRateType.Custom, 0.8f);
                FRCControlModeHandler sticks = AddStickHandler();
                return EngineLoop.Build(() =>
                {
                    FGUITrimInterfaceController trims = Make<FGUITrimInterfaceController>("TrimInterface", GameController.sceneGUIController.gameGUIMainPanel.transform);
                    trims.connectedJoysticks = new[] { sticks.leftStick, sticks.rightStick };
                    trims.statusDisplay = Control<dfLabel>("Status", trims.transform, true);
                    trims.inputRateButton = Button("InputRateButton", trims.transform, trims.gameObject, "SwitchInputRate");
                    Button("TrimButton", trims.transform, trims.gameObject, "Toggle");
                    trims.horizontalTrimScreens = new[] { TrimAxis("LeftHorizontal", trims.transform), TrimAxis("RightHorizontal", trims.transform) };
                    trims.verticalTrimScreens = new[] { TrimAxis("LeftVertical", trims.transform), TrimAxis("RightVertical", trims.transform) };
                    return trims;
                });
            }

            static FInputRCRates Rate(FInputController.InputRateType type, float rate)
            {
                return new FInputRCRates { type = type, pitchRate = rate, rollRate = rate, yawRate = rate, throttleRate = rate };
            }

            static FGUITrimAxis TrimAxis(string name, Transform parent)
            {
                dfPanel panel = Control<dfPanel>(name, parent, true);
                FGUITrimAxis axis = Add<FGUITrimAxis>(panel.gameObject);
                Fill(axis);
                Button("IncreaseButton", axis.transform, axis.gameObject, "Increase");
                Button("DecreaseButton", axis.transform, axis.gameObject, "Decrease");
                return axis;
            }

            /// <summary>
            /// The HUD's difficulty buttons (DifficultySettings_panel), one a mode in mode order.
            /// </summary>
            public DifficultySettings_panel AddDifficultyPanel()
            {
                return EngineLoop.Build(() =>
                {
                    DifficultySettings_panel difficulty = Panel<DifficultySettings_panel>("DifficultyPanel", GameController.sceneGUIController.gameGUIMainPanel.transform);
                    difficulty.GetComponent<dfPanel>().IsVisible = true;
                    difficulty.dfFlow = Add<dfPanelFlowLayout>(difficulty.gameObject);
                    difficulty.difficultyButtons = new dfButton[4];
                    for (int i = 0; i < 4; i++)
                    {
                        difficulty.difficultyButtons[i] = ValueButton(((FDifficultyMode)i).ToString(), difficulty.transform, difficulty.gameObject, "SetDifficulty", i);
                    }
                    return difficulty;
                });
            }

            /// <summary>
            /// The HUD's speed display (FGameGUIControllerRC.speedDisplay).
            /// </summary>
            public FGUISpeedDisplay AddSpeedDisplay()
            {
                return EngineLoop.Build(() =>
                {
                    FGUISpeedDisplay speed = Make<FGUISpeedDisplay>("SpeedDisplay", GameController.sceneGUIController.gameGUIMainPanel.transform);
                    speed.timeDisplay_tm = Add<TextMesh>(speed.gameObject);
                    Fill(speed);
                    GameController.sceneGUIController.speedDisplay = speed;
                    return speed;
                });
            }

            /// <summary>
            /// The scenario's sky (Time of Day, with FTimeOfDay) and its weather controller.
            /// </summary>
            public TOD_Sky AddSkyAndWeather()
            {
                return EngineLoop.Build(() =>
                {
                    TOD_Sky sky = Make<TOD_Sky>("Sky", null);
                    Add<TOD_Time>(sky.gameObject);
                    Add<FTimeOfDay>(sky.gameObject);
                    Make<WeatherController>("Weather", null, w => w.windTransform = Obj("Wind", w.transform).transform);
                    return sky;
                });
            }

            /// <summary>
            /// A streamed world: a one-cell terrain with its grid streamer, a one-cell object grid (trees),
            /// the shadow distance handler and the resources streamer.
            /// </summary>
            public static FGridStreamer AddStreamedWorld(out FUnityTerrainRoot terrain)
            {
                FUnityTerrainRoot root = null;
                FGridStreamer trees = EngineLoop.Build(() =>
                {
                    Make<ResourcesStreamer>("StreamingSystem", null);
                    Make<FShadowDistanceHandler>("ShadowDistance", null, h => h.shadowRange = new Vector2(50f, 300f));
                    root = Make<FUnityTerrainRoot>("Terrain", null, r =>
                    {
                        r.completeTerrainSize = new Vector2(1000f, 1000f);
                        r.cellGridWidth = 1;
                        r.cellGridHeight = 1;
                        r.runtimeLodSettings = new[] { new FTerrainRuntimeLODSettings() };
                        r.cells = new[] { Make<FUnityTerrainCell>("Cell", r.transform) };
                    });
                    Add<FUnityTerrainGridStreamer>(root.gameObject, g => { g.terrainRoot = root; g.lodRadius = new[] { 1, 2 }; });
                    GameObject cell = Obj("TreesCell");
                    cell.SetActive(false);
                    return Make<FGridStreamer>("Trees", null, g =>
                    {
                        g.mode = FGridStreamer.Mode.SetActiveState;
                        g.gridSize = new Vector2(1000f, 1000f);
                        g.lodLoadBatchLength = 2;
                        g.cells = new FGridCellList(1);
                        g.cells[0] = new FGridCell(cell);
                    });
                });
                terrain = root;
                return trees;
            }

            /// <summary>
            /// The streaming debug panel on the HUD, with its open and apply buttons and the row
            /// prototype it clones for each grid streamer.
            /// </summary>
            public static FGUI_StreamingSettingsPanel StreamingPanel()
            {
                return EngineLoop.Build(() =>
                {
                    Transform hud = GameController.sceneGUIController.gameGUIMainPanel.transform;
                    FGUI_StreamingSettingsPanel panel = Panel<FGUI_StreamingSettingsPanel>("StreamingSettings", hud);
                    Fill(panel);
                    panel.streamersPanel = Control<dfPanel>("Streamers", panel.transform, true);
                    dfPanel prototype = Control<dfPanel>("StreamerRow", panel.transform, true);
                    prototype.gameObject.SetActive(false);
                    panel.streamerSettingsPrototype = Add<FGUI_GridStreamer_settings>(prototype.gameObject, r => r.control = prototype);
                    Fill(panel.streamerSettingsPrototype);
                    Button("StreamingSettingsButton", hud, panel.gameObject, "ShowPanel");
                    Button("ApplyButton", panel.transform, panel.gameObject, "ApplyStreamer");
                    return panel;
                });
            }

            /// <summary>
            /// The HUD's on-screen sticks with their control modes (Mode 1 to 4), as the HUD prefab holds
            /// them; on a desktop they only show the inputs.
            /// </summary>
            public FRCControlModeHandler AddStickHandler()
            {
                return EngineLoop.Build(() =>
                {
                    FGameGUIControllerRC hud = GameController.sceneGUIController;
                    FRCControlModeHandler handler = Make<FRCControlModeHandler>("ControlModeHandler", hud.gameGUIMainPanel.transform);
                    handler.leftStick = Make<TouchJoystickArea>("LeftStick", handler.transform, j => { j.is_left = true; j.overrideJoystickGUIPositions = true; });
                    handler.rightStick = Make<TouchJoystickArea>("RightStick", handler.transform, j => j.overrideJoystickGUIPositions = true);
                    handler.leftStick.guiPositions.guiPositions.Add(new FGUIDevicePosition { rect = new Rect(0f, 0f, 0.5f, 0.5f) });
                    handler.rightStick.guiPositions.guiPositions.Add(new FGUIDevicePosition { rect = new Rect(0.5f, 0f, 0.5f, 0.5f) });
                    InputId[,] modes =
                    {
                        { InputId.Yaw, InputId.Pitch, InputId.Bank, InputId.Throttle },
                        { InputId.Yaw, InputId.Throttle, InputId.Bank, InputId.Pitch },
                        { InputId.Bank, InputId.Pitch, InputId.Yaw, InputId.Throttle },
                        { InputId.Bank, InputId.Throttle, InputId.Yaw, InputId.Pitch },
                    };
                    handler.controlModes = new FRCControlModeSetup[4];
                    for (int i = 0; i < 4; i++)
                    {
                        int m = i;
                        handler.controlModes[i] = Data.New<FRCControlModeSetup>(c =>
                        {
                            c.name = "Mode " + (m + 1);
                            c.id = m;
                            c.leftStick = Data.New<FJoystickConfiguration>(j => { j.xInputId = modes[m, 0]; j.yInputId = modes[m, 1]; j.hasThrottle = modes[m, 1] == InputId.Throttle; });
                            c.rightStick = Data.New<FJoystickConfiguration>(j => { j.xInputId = modes[m, 2]; j.yInputId = modes[m, 3]; j.hasThrottle = modes[m, 3] == InputId.Throttle; });
                        });
                    }
                    handler.SetControlMode(FRCControlMode.Mode2);
                    hud.controlModeHandler = handler;
                    return handler;
                });
            }

            /// <summary>
            /// The HUD's pause button, then the pause menu's button.
            /// </summary>
            public void OpenFromPauseMenu(string button)
            {
                Click(GameObject.Find("GameGUI/UI Root/GameGUIPanel/PauseButton").GetComponent<dfButton>());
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
            /// Single player, then Next until the game mode panel shows, with its arcade and realistic
            /// buttons as the menu prefab holds them.
            /// </summary>
            public FGameGUI_Menu_GameModeSelect_rcp ToGameModePanel()
            {
                FGameGUI_Menu_GameModeSelect_rcp modes = GameObject.Find("MenuGUI/UI Root/GameModePanel").GetComponent<FGameGUI_Menu_GameModeSelect_rcp>();
                EngineLoop.Build(() =>
                {
                    modes.arcadeModeButton = Button("ArcadeModeButton", modes.transform, modes.gameObject, "ArcadeModeButton");
                    modes.realisticModeButton = Button("RealisticModeButton", modes.transform, modes.gameObject, "RealisticModeButton");
                    modes.selectedDifficultyPresetsButtonsColor = Color.green;
                    modes.defaultDifficultyPresetsButtonsColor = Color.gray;
                });
                Click(GameObject.Find("MenuGUI/UI Root/FirstPanel/SinglePlayerButton").GetComponent<dfButton>());
                FGameGUIControllerMenu menu = GameController.menuGUIController;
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
                EngineLoop.RunFor(0.4f);
                Assert.True(button.DoClick(), "cannot click " + button.name);
            }

            static Rig Build(FGUIGeneralSettingsPanel panel)
            {
                Rig s = new Rig();
                s.panel = panel;
                Transform p = panel.transform;
                GameObject go = panel.gameObject;
                panel.Button_Audio = Button("AudioTab", p, go, "ButtonHandler_Audio");
                panel.Button_Video = Button("VideoTab", p, go, "ButtonHandler_Video");
                panel.Button_Controls = Button("ControlsTab", p, go, "ButtonHandler_Controls");
                panel.Button_Difficulty = Button("DifficultyTab", p, go, "ButtonHandler_Difficulty");
                panel.Button_Scenario = Button("ScenarioTab", p, go, "ButtonHandler_Scenario");
                panel.Button_Vehicle = Button("VehicleTab", p, go, "ButtonHandler_Vehicle");
                s.close = Button("CloseButton", p, go, "ButtonHandler_Close");

                s.audio = Panel<FGUIAudioSettings>("AudioSettings", p);
                s.audio.controller = s.audio.GetComponent<dfPanel>();
                Fill(s.audio);
                panel.audioSettingsPanel = s.audio;

                s.general = Make<FGUISettings_General>("GeneralSettings", s.audio.transform);
                s.general.thisControl = Add<dfPanel>(s.general.gameObject);
                s.general.unitSystems = new[] { "Metric", "Imperial" };
                s.general.groundCamera_fovRange = new Vector2(20f, 60f);
                s.general.groundCamera_fovStartDistRange = new Vector2(50f, 500f);
                Fill(s.general);
                foreach (dfSlider zero1 in new[] { s.general.groundCamera_fovDistanceStart_slider, s.general.groundCamera_maxZoom_slider })
                {
                    zero1.MaxValue = 1f;
                    zero1.StepSize = 0.01f;
                }

                s.difficulty = Panel<FGUISettings_Difficulty>("DifficultySettings", p);
                Fill(s.difficulty);
                s.difficulty.flowLayout = Add<dfPanelFlowLayout>(s.difficulty.gameObject);
                s.difficulty.difficultyPresetsButtons = new dfButton[4];
                for (int i = 0; i < 4; i++)
                {
                    s.difficulty.difficultyPresetsButtons[i] = ValueButton(((FDifficultyMode)i).ToString(), s.difficulty.transform, s.difficulty.gameObject, "DifficultyPreset", i);
                }
                panel.difficultySettingsPanel = s.difficulty;

                s.video = Panel<FGUIVideoSettings>("VideoSettings", p);
                s.video.applyButton = Button("ApplyButton", s.video.transform, s.video.gameObject, "ApplyButtonHandler");
                s.video.revertButton = Button("RevertButton", s.video.transform, s.video.gameObject, "DiscardButtonHandler");
                s.video.customSettingsLocker = Control<dfPanel>("CustomLocker", s.video.transform, true);
                s.video.scenarioDetailLevels = new[] { "Low", "Medium", "High" };
                Fill(s.video);
                panel.videoSettingsPanel = s.video;

                s.controls = Panel<FGUIControlsSettings>("ControlsSettings", p);
                s.controls.controller = s.controls.GetComponent<dfPanel>();
                FGUIInputMapPanel map = Panel<FGUIInputMapPanel>("InputMapPanel", s.controls.transform);
                s.controls.inputMapPanel = map;
                s.mapInputsButton = Button("MapInputsButton", s.controls.transform, map.gameObject, "ShowPanel");
                s.row = InputRow(InputId.Throttle, map.transform);
                s.scanMap = s.row.inputTypePanel.advancedButtonMap_panel;
                s.scanButton = s.scanMap.transform.Find("ScanButton").GetComponent<dfButton>();
                s.controlMode = Panel<ControlMode_panel>("ControlModePanel", s.controls.transform);
                Fill(s.controlMode);
                s.controlMode.leftInputDisplayPanel = Control<dfPanel>("LeftStickDisplay", s.controlMode.transform, true);
                s.controlMode.rightInputDisplayPanel = Control<dfPanel>("RightStickDisplay", s.controlMode.transform, true);
                s.controlMode.leftInputDisplay_thumb = Control<dfSprite>("Thumb", s.controlMode.leftInputDisplayPanel.transform, true);
                s.controlMode.rightInputDisplay_thumb = Control<dfSprite>("Thumb", s.controlMode.rightInputDisplayPanel.transform, true);
                s.controlMode.controlModeButtons = new dfButton[4];
                for (int i = 0; i < 4; i++)
                {
                    s.controlMode.controlModeButtons[i] = ValueButton("Mode" + (i + 1), s.controlMode.transform, s.controlMode.gameObject, "SetControlMode", i + 1);
                }
                s.controls.controlModePanel = s.controlMode;

                s.accelerometer = Panel<AccellerometerSettings_panel>("AccelerometerPanel", s.controls.transform);
                Fill(s.accelerometer);
                s.accelerometer.accelDisplayPanel = Control<dfPanel>("TiltDisplay", s.accelerometer.transform, true);
                s.accelerometer.actualAccelDisplayThumb = Control<dfSprite>("Thumb", s.accelerometer.accelDisplayPanel.transform, true);
                Button("CalibrateButton", s.accelerometer.transform, s.accelerometer.gameObject, "CalibrateButton");
                s.controls.accelerometerSettings = s.accelerometer;
                panel.controlsSettingsPanel = s.controls;

                s.scenario = Panel<FGUISettings_Scenario>("ScenarioSettings", p);
                s.scenario.controller = s.scenario.GetComponent<dfPanel>();
                s.timePanel = Panel<FGUITimePanel>("TimePanel", s.scenario.transform);
                Fill(s.timePanel);
                FGUIGeneralSubPanel wind = Panel<FGUIGeneralSubPanel>("WindPanel", s.scenario.transform);
                s.scenario.windStrengthSlider = Control<dfSlider>("WindStrength", wind.transform, true);
                s.scenario.windDirectionSlider = Control<dfSlider>("WindDirection", wind.transform, true);
                Fill(s.scenario);
                s.scenario.timeOfDayPanel = s.timePanel;
                s.scenario.windSettingsPanel = wind;
                s.scenario.subPanels = new FGUIGeneralSubPanel[] { s.timePanel, wind };
                panel.scenarioSettingsPanel = s.scenario;
                return s;
            }

            /// <summary>
            /// One input's row of the input map panel: its type panel and the four binding panels.
            /// </summary>
            static FGUI_SingleInputController InputRow(InputId id, Transform parent)
            {
                dfPanel rowPanel = Control<dfPanel>(id + "Row", parent, true);
                FGUI_SingleInputController row = Add<FGUI_SingleInputController>(rowPanel.gameObject, r => { r.inputId = id; r.dfControl = rowPanel; });
                Fill(row);
                dfPanel typePanel = Control<dfPanel>("InputType", row.transform, true);
                FGUI_SingleInputType type = Add<FGUI_SingleInputType>(typePanel.gameObject, t => { t.controller = row; t.thisPanel = typePanel; });
                type.axisOptionsPanel = Control<dfPanel>("AxisOptions", type.transform, true);
                Fill(type);
                type.simpleButtonMap_panel = InputMap("SimpleButtonMap", type.transform);
                type.analogAxisMap_panel = InputMap("AnalogAxisMap", type.transform);
                type.digitalAxisMap_panel = InputMap("DigitalAxisMap", type.transform);
                type.advancedButtonMap_panel = InputMap("AdvancedButtonMap", type.transform);
                row.inputTypePanel = type;
                return row;
            }

            static FGUI_SingleInputMap InputMap(string name, Transform parent)
            {
                dfPanel panel = Control<dfPanel>(name, parent, true);
                FGUI_SingleInputMap map = Add<FGUI_SingleInputMap>(panel.gameObject, m => m.dfControl = panel);
                Fill(map);
                foreach (string message in new[] { "Scan", "ScanPositive", "ScanNegative", "ScanAlternative", "JoystickIdPlus", "JoystickIdMinus" })
                {
                    Button(message + "Button", map.transform, map.gameObject, message);
                }
                return map;
            }

            /// <summary>
            /// A button whose FGUIButton sends message with value (the dfGUI binding with a value).
            /// </summary>
            public static dfButton ValueButton(string name, Transform parent, GameObject target, string message, float value)
            {
                dfButton b = Button(name, parent, target, message);
                FGUIButton fb = b.GetComponent<FGUIButton>();
                fb.message.messageType = FGeneralObjMessageType.Value;
                fb.message.commValue = value;
                return b;
            }

            /// <summary>
            /// The prefab's controls: every unset public dfControl field of c gets a visible control of
            /// its type under c.
            /// </summary>
            public static void Fill(Component c, params string[] skip)
            {
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (typeof(dfControl).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(dfControl) && (f.GetValue(c) as UnityEngine.Object) == null && !skip.Contains(f.Name))
                    {
                        GameObject child = Obj(f.Name, c.transform);
                        f.SetValue(c, child.AddComponent(f.FieldType));
                    }
                }
            }
        }
    }
}
