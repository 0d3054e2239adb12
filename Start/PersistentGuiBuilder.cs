/*
 * Builds the persistent menu layer entirely in code and hands back its controller. Build makes a
 * root object under the given managers transform, a dfGUI root beneath it and the
 * FGUIPersistantController on the root. It then creates each panel under the GUI root, fills the
 * panel's fields with controls made beneath it and stores the panel in the matching controller
 * field. The larger panels come from helper methods that return the finished component, and the
 * templates for repeated lines and buttons go under PrefabRoot instead of the GUI. Each button is
 * wired to a target object and a message string, so renaming a handler on a panel class means
 * changing the string here as well.
 */
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The persistent GUI (MainController.persistantGUI): FGUIPersistantController on its own dfGUI
	/// root under the kept managers, with its panels and their buttons (each button sends the panel
	/// the message its dfGUI binding sends): accept window, status panel, text field, loading screen
	/// with the tips, logo screen, login/fast-register, first login, account, change of password,
	/// keyboard help, background, scoreboard, achievements with their pop-up, the general settings panel with its
	/// tabs and the vehicle select panel.
	/// </summary>
	public static partial class PersistentGuiBuilder
	{
		public static FGUIPersistantController Build(Transform managers)
		{
			// The controller is added to this root itself, while every panel below is parented to
			// the transform GuiRoot returns for it.
			GameObject root = Obj("PersistantGUI", managers);
			Transform ui = GuiRoot(root);
			// Build never reads from the controller. It only writes its fields, one per panel, and
			// then returns it to the caller.
			FGUIPersistantController gui = Add<FGUIPersistantController>(root);

			FGUIGeneralAcceptWindow accept = Panel<FGUIGeneralAcceptWindow>("AcceptWindow", ui);
			accept.titleLabel = Control<dfLabel>("Title", accept.transform, true);
			accept.mainLabel = Control<dfLabel>("Text", accept.transform, true);
			// Each of the three buttons sends a message named like the button itself to the accept
			// window's object.
			accept.acceptButton = Button("AcceptButton", accept.transform, accept.gameObject, "AcceptButton");
			accept.generalButton = Button("OtherButton", accept.transform, accept.gameObject, "OtherButton");
			accept.cancelButton = Button("CancelButton", accept.transform, accept.gameObject, "CancelButton");
			gui.acceptWindow = accept;

			FGUIGeneralStatusDisplayPanel status = Panel<FGUIGeneralStatusDisplayPanel>("StatusPanel", ui);
			status.contentDisplay = Control<dfLabel>("Content", status.transform, true);
			status.abortButton = Button("AbortButton", status.transform, status.gameObject, "AbortButton");
			// The loading animation is a panel nested in the status panel, not a direct child of
			// the GUI root.
			status.loadingAnimation = Panel<FGUIBasePanel>("LoadingAnimation", status.transform);
			gui.statusDisplayPanel = status;

			FGUIGeneralTextFieldPanel text = Panel<FGUIGeneralTextFieldPanel>("TextFieldPanel", ui);
			text.titleLabel = Control<dfLabel>("Title", text.transform, true);
			text.textFieldLabel = Control<dfLabel>("FieldName", text.transform, true);
			text.textBox = Control<dfTextbox>("TextBox", text.transform, true);
			text.okButton = Button("OkButton", text.transform, text.gameObject, "OkButton");
			text.cancelButton = Button("CancelButton", text.transform, text.gameObject, "CancelButton");
			gui.textFieldPanel = text;

			// The set-up callback gives the screen a tip display time of 4, the simple animation
			// and a single wheel entry. That entry's transform is a new object named Wheel under
			// the loading screen, turned at rotSpeed 180.
			FGUILoadingPanel loading = Panel<FGUILoadingPanel>("LoadingScreen", ui, l =>
			{
				l.tipDisplayTime = 4f;
				l.simpleAnimation = true;
				l.wheelsInfo = new LoadingWheelsInfo[] { Data.New<LoadingWheelsInfo>(w => { w.wheelTransform = Obj("Wheel", l.transform).transform; w.rotSpeed = 180f; }) };
			});
			// The two tip labels are created under tipsPanel's transform, so tipsPanel has to be
			// assigned before them.
			loading.tipsPanel = Control<dfPanel>("Tips", loading.transform, true);
			loading.tipTitle = Control<dfLabel>("TipTitle", loading.tipsPanel.transform, true);
			loading.tipText = Control<dfLabel>("TipText", loading.tipsPanel.transform, true);
			gui.generalLoadingScreen = loading;

			gui.logoScreen = Panel<FGUIBasePanel>("LogoScreen", ui);
			// Only the logo screen's dfPanel is switched visible here; the other panels keep
			// whatever visibility Panel gives them.
			gui.logoScreen.GetComponent<dfPanel>().IsVisible = true;

			gui.loginPanel = LoginPanel(ui);

			FGUIFirstLoginPanel firstLogin = Panel<FGUIFirstLoginPanel>("FirstLoginPanel", ui);
			firstLogin.socialPlatformButton = Button("SocialPlatformButton", firstLogin.transform, firstLogin.gameObject, "SocialPlatformButton");
			// The label is a child of the social platform button, so the button must exist first.
			firstLogin.socialPlatformlabel = Control<dfLabel>("Label", firstLogin.socialPlatformButton.transform, true);
			// The offline and login buttons are stored in no field; they only send OfflineMode and
			// LoginButton to the first-login panel.
			Button("OfflineButton", firstLogin.transform, firstLogin.gameObject, "OfflineMode");
			Button("LoginButton", firstLogin.transform, firstLogin.gameObject, "LoginButton");
			gui.firstLoginPanel = firstLogin;

			FGUIAccountPanel account = Panel<FGUIAccountPanel>("AccountPanel", ui);
			Transform a = account.transform;
			// The server redeems promo codes, so the panel offers them.
			account.redeemCodeButtonEnable = true;
			account.usernameDisplay = Control<dfLabel>("Username", a, true);
			account.lastSyncTimeDisplay = Control<dfLabel>("LastSync", a, true);
			account.acceptButton = Button("AcceptButton", a, account.gameObject, "AcceptButton");
			account.logoutButton = Button("LogoutButton", a, account.gameObject, "LogoutButton");
			// From here on the message differs from the object's name: ChangePasswordButton sends
			// ChangePassword and RedeemCodeButton sends RedeemCodeOpenPanel. The panel class has
			// to handle the message names, not the button names.
			account.changePasswordButton = Button("ChangePasswordButton", a, account.gameObject, "ChangePassword");
			account.bindAccountButton = Button("BindAccountButton", a, account.gameObject, "BindToSocial");
			account.redeemCodeButton = Button("RedeemCodeButton", a, account.gameObject, "RedeemCodeOpenPanel");
			account.restoreTransactionsButton = Button("RestoreTransactionsButton", a, account.gameObject, "RestorePurchases");
			account.socialInviteButton = Button("SocialInviteButton", a, account.gameObject, "FacebookInvite");
			// The achievements and info buttons are wired but kept in no field.
			Button("AchievementsButton", a, account.gameObject, "ShowAchievements");
			Button("InfoButton", a, account.gameObject, "InfoButton");
			gui.accountPanel = account;

			FGUIChangeOfPasswordWindow password = Panel<FGUIChangeOfPasswordWindow>("ChangeOfPasswordWindow", ui);
			Transform w = password.transform;
			password.titleLabel = Control<dfLabel>("Title", w, true);
			password.mainLabel = Control<dfLabel>("Text", w, true);
			password.oldPasswordPanel = Control<dfPanel>("OldPassword", w, true);
			// The old-password field is made inside the OldPassword panel, while both new-password
			// fields sit directly in the window.
			password.oldPasswordField = Control<dfTextbox>("OldPasswordField", password.oldPasswordPanel.transform, true);
			password.newPasswordField = Control<dfTextbox>("NewPasswordField", w, true);
			password.newPasswordVerifyField = Control<dfTextbox>("NewPasswordVerifyField", w, true);
			Button("AcceptButton", w, password.gameObject, "AcceptButton");
			Button("CancelButton", w, password.gameObject, "CancelButton");

			gui.keyboardInfoPanel = Panel<FGUIBasePanel>("KeyboardInfoPanel", ui);
			gui.backgroundPanel = Panel<FGUIBasePanel>("BackgroundPanel", ui);
			gui.scoreboardPanel = Scoreboard(ui);
			gui.achievementPanel = Achievements(ui);
			gui.achievementPopUp = AchievementPopUp(ui);
			gui.fGUIGeneralSettingsPanel = Settings(ui);
			// The controller keeps the vehicle select panel as its GameObject, not as the
			// component VehicleSelect returns.
			gui.vehicleSelectPanel = VehicleSelect(ui).gameObject;
			NetworkPanels(ui);
			return gui;
		}

		/// <summary>
		/// Every control after the title is parented to a panel assigned earlier in this method.
		/// Those panels are the main field, the bottom buttons and status, and the online, offline
		/// and first-login option groups, so these lines must keep their order.
		/// </summary>
		static FGUILoginPanel LoginPanel(Transform ui)
		{
			FGUILoginPanel login = Panel<FGUILoginPanel>("LoginPanel", ui);
			Transform p = login.transform;
			GameObject go = login.gameObject;
			login.titleLabel = Control<dfLabel>("Title", p, true);
			login.mainField = Control<dfPanel>("MainField", p, true);
			login.bottom_buttons = Control<dfPanel>("BottomButtons", p, true);
			login.bottom_status = Control<dfPanel>("BottomStatus", p, true);
			login.bottom_status_label = Control<dfLabel>("StatusLabel", login.bottom_status.transform, true);
			login.onlineStatusDisplay = Control<dfLabel>("OnlineStatus", p, true);
			// The three option groups are created without the third argument that the other
			// controls pass.
			login.onlineOptions = Control<dfPanel>("OnlineOptions", p);
			login.offlineOptions = Control<dfPanel>("OfflineOptions", p);
			login.firstLoginOptions = Control<dfPanel>("FirstLoginOptions", p);
			login.accountsDropdown = Control<dfDropdown>("AccountsDropdown", login.mainField.transform, true);
			login.dropdownSprite = Control<dfSprite>("DropdownArrow", login.accountsDropdown.transform, true);
			login.username_textBox = Control<dfTextbox>("Username", login.onlineOptions.transform, true);
			login.password_textBox = Control<dfTextbox>("Password", login.onlineOptions.transform, true);
			login.rememberCheckbox = Control<dfCheckbox>("Remember", login.onlineOptions.transform, true);
			login.forgotButton = Button("ForgotButton", login.onlineOptions.transform, go, "ForgotButton");
			// The already-registered button lives in the first-login group and sends
			// AlreadyRegisteredButtonHandler. The cancel and create buttons below send LoginCancel
			// and RegisterButton.
			login.alreadyRegisteredButton = Button("AlreadyRegisteredButton", login.firstLoginOptions.transform, go, "AlreadyRegisteredButtonHandler");
			login.usernameFirstTime_textBox = Control<dfTextbox>("UsernameFirstTime", login.firstLoginOptions.transform, true);
			login.renameOfflineAccountButton = Button("RenameButton", login.offlineOptions.transform, go, "RenameButton");
			login.deleteOfflineAccountButton = Button("DeleteButton", login.offlineOptions.transform, go, "DeleteButton");
			login.loginButton = Button("LoginButton", login.bottom_buttons.transform, go, "LoginButton");
			login.cancelButton = Button("CancelButton", login.bottom_buttons.transform, go, "LoginCancel");
			login.createButton = Button("CreateButton", login.bottom_buttons.transform, go, "RegisterButton");
			return login;
		}

		/// <summary>
		/// The leaderboards: a button per board (cloned from a prefab), the time scope, the local or
		/// online switch and a line per score (cloned from a prefab).
		/// </summary>
		static FGUIScoreboardPanel Scoreboard(Transform ui)
		{
			// The callback fills the time scope labels in the order All time, This week, This
			// month.
			FGUIScoreboardPanel board = Panel<FGUIScoreboardPanel>("ScoreboardPanel", ui, b => b.timeScopes = new[] { "All time", "This week", "This month" });
			Transform t = board.transform;
			board.scoreboardName = Control<dfLabel>("Name", t, true);
			board.scoreboardModeButton = Button("ModeButton", t, board.gameObject, "ScoreboardModeSelect");
			board.timeScopeDropdown = Control<dfDropdown>("TimeScope", t, true);
			board.dropdownSprite = Control<dfSprite>("DropdownArrow", board.timeScopeDropdown.transform, true);
			// A flow layout is added to the Boards panel and kept in place of the panel itself, so
			// the cloned board buttons are arranged by that layout.
			board.scoreboardSelection_flow = Add<dfPanelFlowLayout>(Control<dfPanel>("Boards", t, true).gameObject);
			board.scoreLinesPanel = Control<dfScrollPanel>("Scores", t, true);
			board.emptyScoreboardsMessage = Control<dfLabel>("Empty", t);
			board.loadingPanel = Panel<FGUIBasePanel>("Loading", t);
			// The close button sends HidePanel and is not stored.
			Button("CloseButton", t, board.gameObject, "HidePanel");

			// The board buttons get their message (the board's index) from the panel.
			board.scoreboardSelectionButtonPrefab = Make<dfButton>("BoardButton", PrefabRoot.transform).gameObject;
			// The button template is made under PrefabRoot, outside the GUI, and gets an
			// FGUIButton beside its dfButton.
			Add<FGUIButton>(board.scoreboardSelectionButtonPrefab);
			// The score line template gets a dfPanel on its own object. Only its GameObject is
			// kept, as the prefab the panel clones for each score.
			FGUIScoreLine line = Make<FGUIScoreLine>("ScoreLine", PrefabRoot.transform);
			Add<dfPanel>(line.gameObject);
			Controls(line);
			board.scoreLinePrefab = line.gameObject;
			return board;
		}

		/// <summary>
		/// The achievements, a line each (cloned from a prefab), and the social platform's button.
		/// </summary>
		static FGUIAchievementPanel Achievements(Transform ui)
		{
			FGUIAchievementPanel panel = Panel<FGUIAchievementPanel>("AchievementPanel", ui);
			Transform t = panel.transform;
			panel.achievementLinesPanel = Control<dfScrollPanel>("Achievements", t, true);
			panel.emptyMessage = Control<dfLabel>("Empty", t);
			panel.loadingPanel = Panel<FGUIBasePanel>("Loading", t);
			panel.socialPlatformButton = Button("SocialPlatformButton", t, panel.gameObject, "SocialPlatformButton");
			Button("CloseButton", t, panel.gameObject, "HidePanel");

			// Built like the score line: a component under PrefabRoot, a dfPanel added to its
			// object, and only the GameObject kept as the template.
			FGUIAchievementLine line = Make<FGUIAchievementLine>("AchievementLine", PrefabRoot.transform);
			Add<dfPanel>(line.gameObject);
			Controls(line);
			panel.achievementLinePrefab = line.gameObject;
			return panel;
		}

		/// <summary>
		/// The settings: a tab button per section and the close button; Audio (with the general
		/// settings), Video, Controls (input map, control modes, accelerometer), Difficulty (a button
		/// per preset, the chosen one green, and what the preset does to the helicopter or the plane),
		/// Scenario (time of day, wind and start location) and Vehicle (it shows
		/// persistantGUI.vehicleSelectPanel).
		/// </summary>
		static FGUIGeneralSettingsPanel Settings(Transform ui)
		{
			FGUIGeneralSettingsPanel panel = Panel<FGUIGeneralSettingsPanel>("GeneralSettingsPanel", ui);
			Transform p = panel.transform;
			GameObject go = panel.gameObject;
			// Each tab button sends ButtonHandler_ followed by its section, so a new section needs
			// a new message and a matching handler.
			panel.Button_Audio = Button("AudioTab", p, go, "ButtonHandler_Audio");
			panel.Button_Video = Button("VideoTab", p, go, "ButtonHandler_Video");
			panel.Button_Controls = Button("ControlsTab", p, go, "ButtonHandler_Controls");
			panel.Button_Difficulty = Button("DifficultyTab", p, go, "ButtonHandler_Difficulty");
			panel.Button_Scenario = Button("ScenarioTab", p, go, "ButtonHandler_Scenario");
			panel.Button_Vehicle = Button("VehicleTab", p, go, "ButtonHandler_Vehicle");
			Button("CloseButton", p, go, "ButtonHandler_Close");

			FGUIAudioSettings audio = Panel<FGUIAudioSettings>("AudioSettings", p);
			// The audio panel's controller is the dfPanel on its own object.
			audio.controller = audio.GetComponent<dfPanel>();
			Controls(audio);
			panel.audioSettingsPanel = audio;

			// The general settings are nested in the audio panel. The callback sets the unit
			// systems Metric and Imperial, a ground camera field of view range of 20 to 60 and a
			// start distance range of 50 to 500.
			FGUISettings_General general = Make<FGUISettings_General>("GeneralSettings", audio.transform, g =>
			{
				g.unitSystems = new[] { "Metric", "Imperial" };
				g.groundCamera_fovRange = new Vector2(20f, 60f);
				g.groundCamera_fovStartDistRange = new Vector2(50f, 500f);
			});
			general.thisControl = Add<dfPanel>(general.gameObject);
			Controls(general);
			// These slider fields are only read after Controls(general), so that call has to stay
			// first.
			Fraction(general.groundCamera_fovDistanceStart_slider);
			Fraction(general.groundCamera_maxZoom_slider);
			// The first-person camera's field of view in degrees (110 at first).
			general.fpvFov_slider.MinValue = 60f;
			general.fpvFov_slider.MaxValue = 120f;

			FGUISettings_Difficulty difficulty = Panel<FGUISettings_Difficulty>("DifficultySettings", p);
			Controls(difficulty);
			difficulty.flowLayout = Add<dfPanelFlowLayout>(difficulty.gameObject);
			// This makes four preset buttons, index 0 to 3. Each is named by casting the index to
			// FDifficultyMode and sends DifficultyPreset with that index. An index with no enum
			// member would get the number as its name, such as "3".
			difficulty.difficultyPresetsButtons = new dfButton[4];
			for (int i = 0; i < 4; i++)
			{
				difficulty.difficultyPresetsButtons[i] = ValueButton(((FDifficultyMode)i).ToString(), difficulty.transform, difficulty.gameObject, "DifficultyPreset", i);
			}
			// The chosen preset's button green, the others grey.
			difficulty.selectedDifficultyPresetsButtonsColor = Color.green;
			difficulty.defaultDifficultyPresetsButtonsColor = Color.gray;
			HeliDifficultyInfo(difficulty);
			PlaneDifficultyInfo(difficulty);
			panel.difficultySettingsPanel = difficulty;

			FGUIVideoSettings video = Panel<FGUIVideoSettings>("VideoSettings", p);
			// Apply sends ApplyButtonHandler and revert sends DiscardButtonHandler, so the revert
			// handler goes by the discard name.
			video.applyButton = Button("ApplyButton", video.transform, video.gameObject, "ApplyButtonHandler");
			video.revertButton = Button("RevertButton", video.transform, video.gameObject, "DiscardButtonHandler");
			video.customSettingsLocker = Control<dfPanel>("CustomLocker", video.transform, true);
			video.scenarioDetailLevels = new[] { "Low", "Medium", "High" };
			VideoStepButtons(video);
			Controls(video);
			panel.videoSettingsPanel = video;

			panel.controlsSettingsPanel = ControlsSettings(p);

			FGUISettings_Scenario scenario = Panel<FGUISettings_Scenario>("ScenarioSettings", p);
			scenario.controller = scenario.GetComponent<dfPanel>();
			FGUITimePanel time = Panel<FGUITimePanel>("TimePanel", scenario.transform);
			Controls(time);
			FGUIGeneralSubPanel wind = Panel<FGUIGeneralSubPanel>("WindPanel", scenario.transform);
			// The wind sliders are made under the wind sub panel but stored on the scenario
			// component, not on the sub panel.
			scenario.windStrengthSlider = Control<dfSlider>("WindStrength", wind.transform, true);
			scenario.windDirectionSlider = Control<dfSlider>("WindDirection", wind.transform, true);
			Controls(scenario);
			scenario.timeOfDayPanel = time;
			scenario.windSettingsPanel = wind;
			StartLocation(scenario);
			// startLocationPanel is read only after StartLocation(scenario) has run. The sub
			// panels are listed in the order time, wind, start location.
			scenario.subPanels = new FGUIGeneralSubPanel[] { time, wind, scenario.startLocationPanel };
			panel.scenarioSettingsPanel = scenario;
			// The vehicle section gets only its panel here, with no controls of its own.
			panel.vehicleSettingsPanel = Panel<FGUISettings_Vehicle>("VehicleSettings", p);
			return panel;
		}

		/// <summary>
		/// The controls section: the input map (a row for each flight input, opened by its button),
		/// the control mode buttons (Mode 1 to 4) with the sticks' display, and the accelerometer.
		/// </summary>
		static FGUIControlsSettings ControlsSettings(Transform p)
		{
			FGUIControlsSettings controls = Panel<FGUIControlsSettings>("ControlsSettings", p);
			controls.controller = controls.GetComponent<dfPanel>();
			FGUIInputMapPanel map = Panel<FGUIInputMapPanel>("InputMapPanel", controls.transform);
			controls.inputMapPanel = map;
			// MapInputsButton is a child of the controls section but sends ShowPanel to the input
			// map's object.
			Button("MapInputsButton", controls.transform, map.gameObject, "ShowPanel");
			// One row per flight input, in the order throttle, yaw, pitch, bank.
			foreach (InputId id in new[] { InputId.Throttle, InputId.Yaw, InputId.Pitch, InputId.Bank })
			{
				InputRow(id, map.transform);
			}

			ControlMode_panel mode = Panel<ControlMode_panel>("ControlModePanel", controls.transform);
			Controls(mode);
			mode.leftInputDisplayPanel = Control<dfPanel>("LeftStickDisplay", mode.transform, true);
			mode.rightInputDisplayPanel = Control<dfPanel>("RightStickDisplay", mode.transform, true);
			mode.leftInputDisplay_thumb = Control<dfSprite>("Thumb", mode.leftInputDisplayPanel.transform, true);
			// Both thumbs are named Thumb; they stay apart because each is made under its own
			// stick display.
			mode.rightInputDisplay_thumb = Control<dfSprite>("Thumb", mode.rightInputDisplayPanel.transform, true);
			mode.controlModeButtons = new dfButton[4];
			for (int i = 0; i < 4; i++)
			{
				// Unlike the difficulty presets, control modes count from 1. i = 0 gives the
				// button Mode1, which sends SetControlMode with 1, and i = 3 gives Mode4 with 4.
				mode.controlModeButtons[i] = ValueButton("Mode" + (i + 1), mode.transform, mode.gameObject, "SetControlMode", i + 1);
			}
			controls.controlModePanel = mode;

			AccellerometerSettings_panel tilt = Panel<AccellerometerSettings_panel>("AccelerometerPanel", controls.transform);
			Controls(tilt);
			tilt.accelDisplayPanel = Control<dfPanel>("TiltDisplay", tilt.transform, true);
			tilt.actualAccelDisplayThumb = Control<dfSprite>("Thumb", tilt.accelDisplayPanel.transform, true);
			// The calibrate button sends CalibrateButton to the accelerometer panel and is not
			// stored.
			Button("CalibrateButton", tilt.transform, tilt.gameObject, "CalibrateButton");
			controls.accelerometerSettings = tilt;
			return controls;
		}

		/// <summary>
		/// One input's row of the input map: its type panel and the four binding panels, each with its
		/// scan and joystick buttons.
		/// </summary>
		static void InputRow(InputId id, Transform parent)
		{
			// The row's name comes from the enum, so InputId.Throttle gives ThrottleRow. The row
			// component goes on that dfPanel and is linked back to it through dfControl.
			dfPanel rowPanel = Control<dfPanel>(id + "Row", parent, true);
			FGUI_SingleInputController row = Add<FGUI_SingleInputController>(rowPanel.gameObject, r => { r.inputId = id; r.dfControl = rowPanel; });
			Controls(row);
			dfPanel typePanel = Control<dfPanel>("InputType", row.transform, true);
			// The type component gets the row controller and its own panel as soon as it is added.
			FGUI_SingleInputType type = Add<FGUI_SingleInputType>(typePanel.gameObject, t => { t.controller = row; t.thisPanel = typePanel; });
			type.axisOptionsPanel = Control<dfPanel>("AxisOptions", type.transform, true);
			Controls(type);
			// One map panel per input type, all four made under the type panel.
			type.simpleButtonMap_panel = InputMap("SimpleButtonMap", type.transform);
			type.analogAxisMap_panel = InputMap("AnalogAxisMap", type.transform);
			type.digitalAxisMap_panel = InputMap("DigitalAxisMap", type.transform);
			type.advancedButtonMap_panel = InputMap("AdvancedButtonMap", type.transform);
			row.inputTypePanel = type;
		}

		static FGUI_SingleInputMap InputMap(string name, Transform parent)
		{
			dfPanel panel = Control<dfPanel>(name, parent, true);
			FGUI_SingleInputMap map = Add<FGUI_SingleInputMap>(panel.gameObject, m => m.dfControl = panel);
			Controls(map);
			// The dead zone slider field is only read after Controls(map).
			Fraction(map.deadZoneSlider);
			// This makes six buttons named after their message; ScanPositive, for example, gives
			// ScanPositiveButton. Each sends its message to this map's object.
			foreach (string message in new[] { "Scan", "ScanPositive", "ScanNegative", "ScanAlternative", "JoystickIdPlus", "JoystickIdMinus" })
			{
				Button(message + "Button", map.transform, map.gameObject, message);
			}
			return map;
		}
	}
}
