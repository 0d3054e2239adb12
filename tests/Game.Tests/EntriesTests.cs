/*
 * These xUnit tests drive the running game through its UI as a player would. Every test first
 * boots and logs in, either directly or through OpenVideoSettings. It then clicks buttons found by
 * scene path or through controller fields, waits with Until for the state each click should
 * produce, and asserts on labels, global settings or physics. The helpers chain together: Play
 * enters a mode and starts its round, PauseMenu opens the in-game pause panel and clicks one of
 * its buttons, and FlyTo and CollectCoins carry the plane through rodeo coins. Board reads the
 * scoreboard rows, and SwitchToNewAccount registers through an HTTP form post and logs in as
 * another pilot. Step order matters throughout, because each Until waits on state left by the
 * click before it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The entries a user clicks to reach the account panel, the leaderboards, the
    /// achievement pop-up, the video step buttons and slider ranges, the start
    /// location, the menu camera's zoom and the web banner, from the program's start.
    /// </summary>
    public class EntriesTests : ProgramTest
    {
        /// <summary>
        /// Menu is the path prefix for the menu scene's UI hierarchy, and Pause is the prefix for
        /// the pause panel's children, used by PauseMenu and the main-menu exit.
        /// </summary>
        const string Menu = "MenuGUI/UI Root/";
        const string Pause = "GameGUI/UI Root/PausePanel/";

        /// <summary>
        /// Read on each access rather than cached, because it can be null before the game scene is
        /// up, which Play waits out with its Hud != null check.
        /// </summary>
        static FGameGUIControllerRC Hud
        {
            get { return GameController.sceneGUIController; }
        }

        /// <summary>
        /// Looked up on each access, so it always refers to whatever vehicle the local player has
        /// at that moment.
        /// </summary>
        static VehicleController Vehicle
        {
            get { return GameController.localPlayer.actualVehicle; }
        }

        /// <summary>The game mode chosen (with the physics button named, if one is), Play, and the start panel's Play.</summary>
        static void Play(string mode, string physicsButton = null)
        {
            // Single-player entry with the catalogue's vehicle; a null physics button leaves the
            // physics choice untouched.
            DemoScript.ChooseAndPlay(mode, "SinglePlayerButton", null, GameCatalogue.Vehicle, physicsButton);
            // The pause menu must be showing in its start mode before its Play button is clicked;
            // the scene type and a non-null Hud are checked first so the later conditions do not
            // dereference a missing controller.
            Until(() => MainController.actualSceneType == FSceneType.GameScene && Hud != null && Hud.pauseMenu.gameModeStartMode && Hud.pauseMenu.actualStatus);
            Click(Hud.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
        }

        static void PauseMenu(string button)
        {
            // The game must be paused and the pause panel shown before the named child button,
            // which lives under that panel, is clicked.
            Click(Button("GameGUI/UI Root/GameGUIPanel/PauseButton"));
            Until(() => GameController.gamePaused && Hud.pauseMenu.actualStatus);
            Click(Button(Pause + button));
        }

        /// <summary>The plane put at a place, held still there (the physics stand-in has no collision solver).</summary>
        static void FlyTo(Vector3 position)
        {
            // Gravity is switched off and velocity zeroed so the plane stays where it is placed.
            // Both the rigidbody and the transform positions are set so physics and rendering
            // agree, and 0.2 s of engine time lets the scene react to the new position.
            Vehicle.this_rigidbody.useGravity = false;
            Vehicle.this_rigidbody.velocity = Vector3.zero;
            Vehicle.this_rigidbody.position = position;
            Vehicle.this_transform.position = position;
            EngineLoop.RunFor(0.2f);
        }

        /// <summary>The rodeo's coins flown through, the first or both (500 and 700 points).</summary>
        static void CollectCoins(int count)
        {
            // The cast requires the current mode to be the coin rodeo. A count larger than the
            // coin array throws an index exception.
            FGameMode_CoinRodeo_coin[] coins = ((FGameMode_CoinRodeo_rcp3)GameController.gameMode).rodeoCoins;
            for (int i = 0; i < count; i++)
            {
                // Each coin takes two moves, into the coin and then 200 units above it.
                // CollectCoins(2) therefore makes four moves and scores 500 + 700 = 1200, the
                // total the leaderboard tests expect.
                FlyTo(coins[i].transform.position);
                FlyTo(coins[i].transform.position + new Vector3(0f, 200f, 0f));
            }
        }

        static string[] Board()
        {
            FGUIScoreboardPanel board = Gui.scoreboardPanel;
            // One second of engine time first gives the panel a chance to start its load before
            // the wait checks that loading has finished.
            EngineLoop.RunFor(1f);
            // The wait needs the panel shown, its loading panel hidden and at least one score line
            // present, so an empty board is never returned.
            Until(() => board.actualStatus && !board.loadingPanel.actualStatus && board.scoreLinesPanel.GetComponentsInChildren<FGUIScoreLine>().Length > 0);
            // Each row becomes rank, name and score joined by single spaces, for example "2 Rival
            // 500".
            return board.scoreLinesPanel.GetComponentsInChildren<FGUIScoreLine>().Select(l => l.rankLabel.Text + " " + l.nameLabel.Text + " " + l.scoreLabel.Text).ToArray();
        }

        /// <summary>A second pilot: the open account panel's logout, then the login panel's register (the server's form, filled in the browser) and login.</summary>
        static void SwitchToNewAccount(string alias, string password)
        {
            // Requires the account panel to be open already, because its logout button starts the
            // switch.
            Click(Gui.accountPanel.logoutButton);
            Until(() => Gui.firstLoginPanel.actualStatus);
            // The first login panel's LoginButton leads to the full login panel; the wait below
            // also requires that panel to have left its first mode.
            Click(Gui.firstLoginPanel.transform.Find("LoginButton").GetComponent<dfButton>());
            FGUILoginPanel login = Gui.loginPanel;
            Until(() => login.actualStatus && !login.first);
            // The create button opens the server's registration page, whose address the test reads
            // back from Application.lastOpenedURL and posts to directly.
            Click(login.createButton);
            using (HttpClient browser = new HttpClient())
            {
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "u", alias }, { "m", alias + "@example.com" }, { "p", password } });
                // The form fields u, m and p carry the alias, a mail address derived from it and
                // the password. .Result blocks until the server answers, and the page must contain
                // "Account created".
                Assert.Contains("Account created", browser.PostAsync(Application.lastOpenedURL, form).Result.Content.ReadAsStringAsync().Result);
            }
            login.username_textBox.Text = alias;
            login.password_textBox.Text = password;
            Click(login.loginButton);
            // Login counts as finished only when the logged-in account has the new alias and no
            // login is still in progress.
            Until(() => FAccountsManager.sharedManager.LoggedInAccount is FAccount && FAccountsManager.sharedManager.LoggedInAccount.UserAlias == alias
                && !FAccountsManager.sharedManager.IsProcessingAccountLogin);
        }

        [Fact]
        public void TheAccountPanelOpensFromTheMenusAccountButtonAndFromThePauseMenuWhereANewLoginRestartsTheRound()
        {
            BootAndLogIn();
            FGUIAccountButtonPanel button = GameObject.Find(Menu + "AccountButtonPanel").GetComponent<FGUIAccountButtonPanel>();
            Until(() => button.dfControl.IsVisible);
            Assert.Equal(DemoScript.PilotName, button.userNameField.Text);
            // A logged-in account's button shows a green user icon.
            Assert.Equal(Color.green, (Color)button.userIcon.Color);

            Click(Button(Menu + "AccountButtonPanel/AccountButton"));
            Assert.True(Gui.accountPanel.actualStatus);
            Assert.Equal(DemoScript.PilotName, Gui.accountPanel.usernameDisplay.Text);
            Click(Gui.accountPanel.transform.Find("InfoButton").GetComponent<dfButton>());
            // The info button's link is read back from the last URL the application opened.
            Assert.Equal(Gui.accountPanel.infoButtonLink, Application.lastOpenedURL);
            Click(Gui.accountPanel.acceptButton);
            Until(() => !Gui.accountPanel.actualStatus);

            Play(GameCatalogue.Rodeo);
            PauseMenu("AccountButton");
            Assert.True(Gui.accountPanel.actualStatus);
            Assert.Equal(DemoScript.PilotName, Gui.accountPanel.usernameDisplay.Text);

            // The login restarts the timed round: the new one plays to its end, the old one's time runs out unheard.
            List<string> exceptions = new List<string>();
            // Only exception-level log messages are collected, so warnings or errors during the
            // account switch do not fail the test.
            LogCallback listen = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
            Application.logMessageReceived += listen;
            try
            {
                FGameMode round = GameController.gameMode;
                SwitchToNewAccount("Rival", "secret1");
                // A new game-mode instance must replace the old one and stop at the start panel
                // before the wait ends.
                Until(() => GameController.gameMode != round && Hud.pauseMenu.gameModeStartMode && Hud.pauseMenu.actualStatus);
                // The 15 s pause runs out the old round's time while the new round still waits at
                // its start panel.
                EngineLoop.RunFor(15f);
                Click(Hud.pauseMenu.playButton);
                // The new round must reach its end within 15 s of Play.
                Until(() => GameController.gameMode.gameEnded, 15f);
            }
            finally
            {
                // Removed in finally so the listener cannot collect messages from later tests even
                // when an assertion above throws.
                Application.logMessageReceived -= listen;
            }
            Assert.Empty(exceptions);
        }

        [Fact]
        public void ARodeoScoreIsRankedWithASecondPilotsOnTheMenuPosterTheEndPanelAndThePauseMenu()
        {
            BootAndLogIn();
            Play(GameCatalogue.Rodeo);
            // Both coins give the first pilot 1200 points.
            CollectCoins(2);
            Until(() => Hud.gameEndPanel.actualStatus && Hud.gameEndPanel.secondPanel.IsVisible);
            Click(Button("GameGUI/UI Root/GameEndPanel/SecondPanel/MainMenuButton"));
            Until(() => GameController.menuGUIController != null && GameController.menuGUIController.startPanel.actualStatus);
            // The single-player button must accept input before the mode panel is used, or the
            // choice can be lost during the menu's entry.
            Until(() => Button(Menu + "FirstPanel/SinglePlayerButton").AcceptsUserInput);

            DemoScript.Choose("GameModePanel", GameCatalogue.Rodeo);
            dfLabel top = GameObject.Find(Menu + "GameModePanel/LeaderboardPoster").GetComponent<FGameGUI_Menu_ULeaderboardPanel_rcp>().scoreLines[0];
            // The poster's line format differs from the scoreboard's, with a dot after the rank
            // and two spaces before the score.
            Until(() => top.Text == "1. " + DemoScript.PilotName + "  1200");

            // Opens the account panel that SwitchToNewAccount needs for its logout.
            Click(Button(Menu + "AccountButtonPanel/AccountButton"));
            SwitchToNewAccount("Rival", "secret1");
            Play(GameCatalogue.Rodeo);
            // One coin gives the second pilot 500 points, below the first pilot's 1200, so the
            // order is fixed.
            CollectCoins(1);
            Until(() => Hud.gameEndPanel.actualStatus && Hud.gameEndPanel.secondPanel.IsVisible);

            Click(Hud.gameEndPanel.scoreboardButton);
            string[] ranked = { "1 " + DemoScript.PilotName + " 1200", "2 Rival 500" };
            Assert.Equal(ranked, Board());
            Click(Gui.scoreboardPanel.transform.Find("CloseButton").GetComponent<dfButton>());

            // Retry returns to the start panel of a new round; the pause menu's scoreboard must
            // show the same two rows as the end panel's.
            Click(Button("GameGUI/UI Root/GameEndPanel/SecondPanel/RetryButton"));
            Until(() => Hud.pauseMenu.gameModeStartMode && Hud.pauseMenu.actualStatus);
            Click(Hud.pauseMenu.playButton);
            Until(() => GameController.gameMode.gameStarted);
            PauseMenu("ScoreboardButton");
            Assert.Equal(ranked, Board());
        }

        [Fact]
        public void AnAchievementCompletedInTheRodeoPopsUp()
        {
            BootAndLogIn();
            Play(GameCatalogue.Rodeo);
            FGUIAchievementPopUp popUp = Gui.achievementPopUp;
            CollectCoins(1);
            // A single coin is not enough for the pop-up.
            Assert.False(popUp.actualStatus);

            // This call flies through the first coin again and then the second, completing the run
            // that unlocks the achievement.
            CollectCoins(2);
            // Full opacity is awaited so the label is read only after the pop-up has faded in.
            Until(() => popUp.actualStatus && popUp.dfControl.Opacity == 1f);
            Assert.Equal("Achievement unlocked: Rodeo rider", popUp.label.Text);
            // The pop-up must close on its own within 10 s.
            Until(() => !popUp.actualStatus, 10f);
        }

        static FGUIGeneralSettingsPanel Settings
        {
            get { return Gui.fGUIGeneralSettingsPanel; }
        }

        /// <summary>The menu's settings button, then the video tab.</summary>
        static FGUIVideoSettings OpenVideoSettings()
        {
            // Boots and logs in itself, so the video-settings tests do not.
            BootAndLogIn();
            Click(Button(Menu + "GeneralButtons/SettingsButton"));
            Click(Settings.Button_Video);
            return Settings.videoSettingsPanel;
        }

        [Fact]
        public void EachVideoStepButtonChangesItsSettingAndApplySetsTheQualityOnes()
        {
            FGUIVideoSettings video = OpenVideoSettings();
            object[] before = Quality();

            foreach (string setting in new[] { "MasterTextureLimit", "AnisotropicFiltering", "AntiAliasing", "ShadowProjection", "ShadowCascade", "BlendWeights", "VSync" })
            {
                // The field name is derived from the setting name: "VSync" gives "vSync", then
                // "vSync_label", "vSync_incrementButton" and "vSync_decrementButton". A misnamed
                // field makes GetField return null and the GetValue call throw.
                string field = char.ToLower(setting[0]) + setting.Substring(1);
                dfLabel label = (dfLabel)typeof(FGUIVideoSettings).GetField(field + "_label").GetValue(video);
                dfButton up = (dfButton)typeof(FGUIVideoSettings).GetField(field + "_incrementButton").GetValue(video);
                dfButton down = (dfButton)typeof(FGUIVideoSettings).GetField(field + "_decrementButton").GetValue(video);
                string shown = label.Text;
                // The decrement button is used when the increment one is hidden; either way the
                // shown label must change.
                Click(up.IsVisible ? up : down);
                Assert.NotEqual(shown, label.Text);
            }
            // The changes take effect only after Apply and the confirmation window's accept.
            Click(video.applyButton);
            Until(() => Gui.acceptWindow.actualStatus);
            Click(Gui.acceptWindow.acceptButton);

            object[] after = Quality();
            // Index i pairs the same setting before and after, since both arrays come from Quality
            // and every one of the seven settings must have changed.
            for (int i = 0; i < before.Length; i++)
            {
                Assert.NotEqual(before[i], after[i]);
            }
        }

        [Fact]
        public void ADiscardedResolutionStaysOffWhenTheMaximumLodLevelIsApplied()
        {
            FGUIVideoSettings video = OpenVideoSettings();
            int width = Screen.width;
            int height = Screen.height;
            try
            {
                // Picks the first listed resolution whose width differs from the current one;
                // Revert then discards that pick before the LOD change is applied.
                video.resolutionDropdown.SelectedIndex = System.Array.FindIndex(Screen.resolutions, r => r.width != width);
                Click(video.revertButton);
                video.maximumLODLevel_slider.Value = 2f;
                Click(video.applyButton);

                // The width must be unchanged while the LOD level of 2 is applied.
                Assert.Equal(width, Screen.width);
                Assert.Equal(2, QualitySettings.maximumLODLevel);
            }
            finally
            {
                // Restores the starting size in windowed mode whether or not the assertions
                // passed.
                Screen.SetResolution(width, height, false);
            }
        }

        [Fact]
        public void AScenarioDetailChangeAloneIsAppliedAfterTheRestartPrompt()
        {
            FGUIVideoSettings video = OpenVideoSettings();
            Click(video.transform.Find("ScenarioDetailIncrement").GetComponent<dfButton>());
            // One increment from the starting level shows "Medium", which apply stores as quality
            // setting id 1.
            Assert.Equal("Medium", video.scenarioDetail_label.Text);

            Click(video.applyButton);
            Until(() => Gui.acceptWindow.actualStatus);
            Click(Gui.acceptWindow.acceptButton);
            Assert.Equal(1, MainController.qualitySettingId);
        }

        static object[] Quality()
        {
            // The order must match the setting names iterated in the step-button test, since the
            // two arrays are compared by index.
            return new object[] { QualitySettings.masterTextureLimit, QualitySettings.anisotropicFiltering, QualitySettings.antiAliasing, QualitySettings.shadowProjection,
                QualitySettings.shadowCascades, QualitySettings.blendWeights, QualitySettings.vSyncCount };
        }

        [Fact]
        public void AJoystickDeadZoneOfFiveHundredthsIsKeptAndTheFieldOfViewKeepsItsDegrees()
        {
            BootAndLogIn();
            Play(GameCatalogue.FreeFlight);
            PauseMenu("SettingsButton");
            // The game's default first-person FOV (110 degrees) is within the slider's range.
            dfSlider fov = Settings.audioSettingsPanel.GetComponentInChildren<FGUISettings_General>().fpvFov_slider;
            fov.Value = 110f;
            Assert.Equal(110f, fov.Value);
            // Setting the slider must also update the camera's stored field of view, not only the
            // slider.
            Assert.Equal(110f, MainController.fpvCameraFov);

            Click(Settings.Button_Controls);
            Click(Settings.controlsSettingsPanel.transform.Find("MapInputsButton").GetComponent<dfButton>());
            FGUI_SingleInputType throttle = Settings.controlsSettingsPanel.inputMapPanel.transform.Find("ThrottleRow").GetComponent<FGUI_SingleInputController>().inputTypePanel;
            // Checking the analog-axis box shows the advanced map, whose dead zone starts at 0.1
            // and is compared to three decimals.
            Click(throttle.analogAxis_checkox);
            FGUI_SingleInputMap axis = throttle.advancedButtonMap_panel;
            Assert.Equal(0.1f, axis.actualConfig.deadZone, 3);
            Assert.Equal("0.1", axis.deadZoneDisplay.Text);

            // The default joystick dead zone is 0.05, and the display must show it with two
            // decimals.
            axis.deadZoneSlider.Value = throttle.defJoyDeadZone;
            Assert.Equal(0.05f, axis.actualConfig.deadZone, 3);
            Assert.Equal("0.05", axis.deadZoneDisplay.Text);
        }

        [Fact]
        public void TheStartLocationChosenInTheScenarioTabMovesThePlaneWhichStaysParkedInTheWindAndTheStripsButtonGoesRoundItsSlots()
        {
            BootAndLogIn();
            // Carrier Ops allows no home change: its scenario tab opened first keeps the panel off.
            Play(GameCatalogue.CarrierOps);
            PauseMenu("SettingsButton");
            Click(Settings.Button_Scenario);
            // Closing the settings panel, then Main Menu and the confirmation's accept, leave
            // Carrier Ops for the menu.
            Click(Settings.transform.Find("CloseButton").GetComponent<dfButton>());
            Click(Button(Pause + "MainMenuButton"));
            Click(Gui.acceptWindow.acceptButton);
            // Both the menu scene name and an active single-player button are awaited before the
            // next mode is chosen.
            Until(() => Application.loadedLevelName == GameHost.MenuScene && Button(Menu + "FirstPanel/SinglePlayerButton").AcceptsUserInput);
            Play(GameCatalogue.FreeFlight, "RealisticModeButton");
            FVehicleHomeLandingStrip hangar = (FVehicleHomeLandingStrip)GameController.vehicleHomesController.GetVehicleHome(GameSceneBuilder.Hangar);
            PauseMenu("SettingsButton");
            Click(Settings.Button_Scenario);
            FGUIStartLocationPanel start = (FGUIStartLocationPanel)Settings.scenarioSettingsPanel.startLocationPanel;
            Until(() => start.actualStatus);
            Assert.Equal(GameSceneBuilder.StartHome, start.actualHomeNameDisplay.Text);
            // The carrier holds the plane on its catapult, and lets it go when it is sent elsewhere.
            foreach (string home in new[] { GameSceneBuilder.Carrier, GameSceneBuilder.Hangar })
            {
                // Next cycles the start locations until the wanted name is shown.
                while (start.actualHomeNameDisplay.Text != home)
                {
                    Click(start.nextButton);
                }
                Click(start.goButton);
                // One engine step lets the move take effect before the rigidbody's kinematic flag
                // is checked; it must be set only at the carrier.
                EngineLoop.Step();
                Assert.Equal(home == GameSceneBuilder.Carrier, Vehicle.this_rigidbody.isKinematic);
            }
            Assert.Same(hangar, GameController.actualPlayerHome);
            // After the hangar move, the plane's spawn point is the hangar's own spawn position.
            Assert.Equal(hangar.spawnPosition.position, Vehicle.spawnTransform.position);
            // A wind from behind (5 m/s from the south).
            Settings.scenarioSettingsPanel.windStrengthSlider.Value = 25f;
            Settings.scenarioSettingsPanel.windDirectionSlider.Value = 50f;
            Click(Settings.transform.Find("CloseButton").GetComponent<dfButton>());
            Click(Hud.pauseMenu.playButton);
            // Play resumes the game, and the wait ends once it is unpaused.
            Until(() => !GameController.gamePaused);

            // Parked with the motor off, the plane stays on the ground, its weight holding it level.
            EngineLoop.RunFor(3f);
            // After 3 s parked, the height must stay within 1.9 to 2.1 and the tilt under one
            // degree; the euler angles are put into the failure message.
            Assert.InRange(Vehicle.this_transform.position.y, 1.9f, 2.1f);
            Assert.True(Vector3.Angle(Vehicle.this_transform.up, Vector3.up) < 1f, "tilted " + Vehicle.this_transform.eulerAngles);

            FGameGUIControllerRC_plane hud = (FGameGUIControllerRC_plane)Hud;
            Until(() => hud.onLandingStripPanel.actualStatus);
            Vector3[] slots = hangar.spawnPositions_info.Select(i => i.position.position).ToArray();
            dfButton change = hud.onLandingStripPanel.transform.Find("ChangeSpawnPositionButton").GetComponent<dfButton>();
            // Two clicks must give two different spawn points, both among the hangar's listed
            // slots.
            Click(change);
            Vector3 first = Vehicle.spawnTransform.position;
            Click(change);
            Assert.Contains(first, slots);
            Assert.Contains(Vehicle.spawnTransform.position, slots);
            Assert.NotEqual(first, Vehicle.spawnTransform.position);
            // Once the place has loaded, full throttle rolls it as usual (no catapult launch once it
            // has left the carrier).
            Until(() => !MainController.inputController.playerInputLock);
            Flight.ArmAndThrottle(1f);
            EngineLoop.RunFor(1f);
            // One second at full throttle must bring the speed to between 20 and 80.
            Assert.InRange(Vehicle.thisRigidbodyVelocityMagnitude, 20f, 80f);
        }

        [Fact]
        public void TheFirstPanelsZoomButtonsTurnTheMenuCameraToTheirPosterAndBack()
        {
            BootAndLogIn();
            FMenuCamera camera = MainController.mainMenuCamera;
            FMenuCameraTargetInfo spot = GameController.menuGUIController.startPanel.GetComponent<FGameGUI_Menu_FirstPanel>().menuCameraPosition;
            // At boot the menu camera targets the first panel's camera position.
            Assert.Same(spot, camera.actualTarget);
            GameObject posterButton = GameController.menuGUIController.startPanel.GetComponent<FGameGUI_Menu_FirstPanel>().posterAd_Button;

            // ZoomButton1 moves the camera to zoomInPositions[1] within 0.1 units in 3 s and shows
            // the poster button.
            Click(Button(Menu + "FirstPanel/ZoomButton1"));
            EngineLoop.RunFor(3f);
            Assert.True((camera.transform.position - spot.zoomInPositions[1].position).magnitude < 0.1f);
            Assert.True(posterButton.activeSelf);

            // A second click on the same button returns to the main position and hides the poster
            // button.
            Click(Button(Menu + "FirstPanel/ZoomButton1"));
            EngineLoop.RunFor(3f);
            Assert.True((camera.transform.position - spot.mainPosition.position).magnitude < 0.1f);
            Assert.False(posterButton.activeSelf);
        }

        [Fact]
        public void TheWebBannerShowsTheServersAdAndOpensItsLink()
        {
            BootAndLogIn();
            dfWebSprite banner = GameObject.Find(Menu + "AdBanner").GetComponent<dfWebSprite>();
            // Both visibility and a downloaded texture are awaited; the width check shows a real
            // image was loaded from the test server.
            Until(() => banner.IsVisible && banner.Texture != null);
            Assert.Equal(server.BaseUrl + "/gamedata/banner.png", banner.URL);
            Assert.True(banner.Texture.width > 2);

            // Clicking the banner opens the server's FAQ page, read back from the last opened URL.
            Click(banner);
            Assert.Equal(server.BaseUrl + "/gamedata/faq.html", Application.lastOpenedURL);
        }
    }
}
