using System.Collections.Generic;
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// A game scene: the rcp3 game scene controller with its input ids, layer masks, map holder and
	/// camera loader; the ground; the vehicle homes on it (the runway, the hangar's landing strip with
	/// two slots, the helipad with its charging pad, the carrier with its catapult and arrestor
	/// cables), each with its landing trigger; the modes' scenery;
	/// the world (WorldBuilder: sky, weather, sounds, streamed terrain and objects, streaming areas,
	/// platform settings); and the
	/// in-game HUD (FGameGUIControllerRC_plane) with its pause/start and end panels, displays,
	/// minimap, tips, sticks, trim screens, difficulty buttons, start-location panel and streaming
	/// settings panel; the in-game parts (GameParts: limits, map, TV cameras, doors, traffic,
	/// guard, tips); and the weapons' parts (WeaponScenery: the effects pool, the HUD's target
	/// arrows, the stereo an IR beam switches).
	/// The game mode and the vehicle come from Resources (Prefabs) when the scene controller asks.
	/// </summary>
	public static partial class GameSceneBuilder
	{
		public const string StartHome = "Runway";
		public const string Hangar = "Hangar";
		public const string Helipad = "Helipad";
		public const string DoubleTapFireTip = "DoubleTapFire";
		public const int GroundLayer = 11;
		public const int IgnoreRaycastLayer = 2;
		/// <summary>The shells' and missiles' layer: what they hit takes their damage, not a crash's.</summary>
		public const int BulletLayer = 14;
		public const float MapHeight = 1500f;
		public static readonly Vector3 HelipadPosition = new Vector3(-100f, 0f, 0f);
		/// <summary>What the charging pad gives a touching energy receiver each physics step (a battery holds 100).</summary>
		public const float ChargingRate = 0.5f;

		public static void Build(string scene)
		{
			Transform mapHolder = Obj("MapHolder").transform;
			mapHolder.position = new Vector3(0f, MapHeight, 0f);
			mapHolder.rotation = Quaternion.Euler(90f, 0f, 0f);
			SceneControllerGame_rcp3 controller = Make<SceneControllerGame_rcp3>("SceneController", null, s =>
			{
				s.sceneType = FSceneType.GameScene;
				s.sceneSaveSuffix = scene;
				s.sceneName = scene;
				s.setupWaitTime = 0.5f;
				s.generalScaleFactor = 10f;
				s.gameModeName = GameCatalogue.FreeFlight;
				s.gameModeTrack = 0;
				s.startVehicle = GameCatalogue.Vehicle;
				s.pauseGameInputId = InputId.Pause;
				s.cameraChangeInputId = InputId.Camera;
				s.lookBackInputId = InputId.LookBack;
				s.vResetInputId = InputId.Reset;
				s.displayInfo.sceneName = scene;
				s.displayInfo.data = SceneData();
				s.cameraLoader = CameraLoader(s.transform);
				// Bullets and cameras see every layer; the ground hides what lies behind it, from the
				// TV cameras too; a vehicle takes no crash damage from what hits it on the bullets'
				// layer.
				s.layerMasks = new FLayerMask[]
				{
					new FLayerMask { type = FLayerMaskType.MainCamera, mask = ~0 },
					new FLayerMask { type = FLayerMaskType.BulletHit, mask = ~0 },
					new FLayerMask { type = FLayerMaskType.DamageOccluders, mask = 1 << GroundLayer },
					new FLayerMask { type = FLayerMaskType.SightOccluders, mask = 1 << GroundLayer },
					new FLayerMask { type = FLayerMaskType.ScenarioCameraRayMask, mask = 1 << GroundLayer },
					new FLayerMask { type = FLayerMaskType.NoCollisionDamage, mask = 1 << BulletLayer },
					new FLayerMask { type = FLayerMaskType.FPVCamera, mask = ~0 },
				};
				s.mapMode = FGameMapMode.Follow;
				s.mapCameraHolderPositions = new FGameMapHolderInfo[] { new FGameMapHolderInfo { name = "Follow", holder = mapHolder, type = FGameMapMode.Follow } };
			});
			LoaderSceneBuilder.EnsurePersistentManagers();

			// The ground, its top at y = 0: raycasts (ground height, spawn points) see it, vehicles
			// rest, roll and crash on it.
			GameObject ground = Obj("Ground");
			ground.layer = GroundLayer;
			ground.transform.position = new Vector3(0f, -10f, 0f);
			Add<BoxCollider>(ground, c => c.size = new Vector3(20000f, 20f, 20000f));

			Homes();
			ModeScenery();
			World(scene, controller);
			Hud();
			GuiPlacements();
			InGameParts(scene);
			WeaponParts();
		}

		/// <summary>
		/// The homes on the ground: the runway (120 m; planes start at its near end), the hangar's landing
		/// strip with two slots, the helipad beside the runway (helicopters start on it), whose
		/// pad is a charging pad flush with the ground, and the carrier (CarrierScenery). A home's
		/// trigger registers a landing and tells the landing gear it is on a pad.
		/// </summary>
		static void Homes()
		{
			VehicleHomesController homes = Make<VehicleHomesController>("VehicleHomes", null);
			FVehicleHome runway = Make<FVehicleHome>(StartHome, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			Trigger(runway.gameObject, new Vector3(60f, 20f, 1200f), new Vector3(0f, 10f, 500f));
			runway.spawnPosition = Obj("SpawnPosition", runway.transform).transform;

			FVehicleHomeLandingStrip hangar = Make<FVehicleHomeLandingStrip>(Hangar, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			hangar.transform.position = new Vector3(2000f, 0f, 0f);
			Trigger(hangar.gameObject, new Vector3(300f, 20f, 300f), new Vector3(0f, 10f, 0f));
			hangar.spawnPositions_info = new FVehicleHomeLandingStrip.SpawnPositionInfo[] { Slot(hangar.transform, -30f), Slot(hangar.transform, 30f) };
			hangar.spawnPosition = hangar.spawnPositions_info[0].position;

			FVehicleHome helipad = Make<FVehicleHome>(Helipad, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Heli });
			helipad.transform.position = HelipadPosition;
			Trigger(helipad.gameObject, new Vector3(40f, 20f, 40f), new Vector3(0f, 10f, 0f));
			ChargingPad pad = Make<ChargingPad>("ChargingPad", helipad.transform, p => p.rechargeRate = ChargingRate);
			pad.transform.localPosition = Vector3.zero;
			pad.gameObject.layer = GroundLayer;
			Add<BoxCollider>(pad.gameObject, c => { c.size = new Vector3(30f, 2f, 30f); c.center = new Vector3(0f, -1f, 0f); });

			homes.homes = new FVehicleHome[] { runway, hangar, helipad, CarrierHome(homes.transform) };
		}

		static FVehicleHomeLandingStrip.SpawnPositionInfo Slot(Transform strip, float x)
		{
			Transform t = Obj("Slot", strip).transform;
			t.localPosition = new Vector3(x, 0f, 0f);
			return new FVehicleHomeLandingStrip.SpawnPositionInfo { position = t };
		}

		static FPlatformGOLoader CameraLoader(Transform parent)
		{
			return Make<FPlatformGOLoader>("CameraLoader", parent, l =>
			{
				l.loadOnStart = false;
				l.instantiateOnLoad = true;
				l.resourceFolderPath = Prefabs.CamerasRoot;
				l.platforms = new FGameObjectPlatformLoadInfo[]
				{
					Data.New<FGameObjectPlatformLoadInfo>(p =>
					{
						p.name = "Desktop";
						p.platform.platforms = new RuntimePlatform[] { Application.platform };
						p.devices = new FGameObjectDeviceLoadInfo[]
						{
							Data.New<FGameObjectDeviceLoadInfo>(d => { d.name = "Default"; d.goResourceName = Prefabs.CameraController; d.deviceId = new int[] { 0 }; }),
						};
					}),
				};
			});
		}

		static FGUIMessageConsole Console(Transform parent)
		{
			FGUIMessageConsole console = Make<FGUIMessageConsole>("MessageConsole", parent, c =>
			{
				c.messageLifeTime = 5f;
				c.messageUpdateRate = 0.5f;
				c.dynamicPoolSize = 3;
				c.defaultDynamicDisplayTime = 1f;
				c.defaultDynamicMessageColor = Color.white;
			});
			console.panel = Add<dfPanel>(console.gameObject);
			console.panelBackground = Control<dfPanel>("Background", console.transform, true);
			console.textDisplay = Control<dfLabel>("Text", console.transform);
			console.dynamicMessagePrototype = Make<FGUIDynamicMessage>("DynamicMessage", console.transform, m =>
			{
				m.label = Add<dfLabel>(m.gameObject);
				m.tween = Add<dfTweenVector3>(m.gameObject);
				m.opacityTween = Add<dfTweenFloat>(m.gameObject);
			});
			return console;
		}

		static void Hud()
		{
			GameObject gui = Obj("GameGUI");
			Transform ui = GuiRoot(gui);

			FGameGUIControllerRC_plane hud = Add<FGameGUIControllerRC_plane>(gui);
			hud.updateStatuses = true;
			FGUI_GameGUIPanel gamePanel = GameGuiPanel(ui);
			hud.gameGUIMainPanel = gamePanel;
			hud.missionGUIMainPanel = Panel<FGUIBasePanel>("MissionGUIPanel", ui);
			Transform game = hud.gameGUIMainPanel.transform;
			Button("PauseButton", game, gui, "PauseButton");
			Button("ResetButton", game, gui, "ResetVehicle");
			FindMatchButton(game, gui);
			hud.cameraButton = Control<dfButton>("CameraButton", game, true);
			hud.navArrow = Make<FGUINavigationArrow>("NavigationArrow", game, n => n.graphicRoot = Obj("Arrow", n.transform));
			TargetArrows(hud.navArrow);
			hud.console = Console(game);
			hud.comicBubble = ComicBubble(game);
			hud.generalLoadingPanel = Panel<FGUIGeneralLoadingPanel>("GeneralLoadingPanel", ui);
			hud.speedDisplay = Make<FGUISpeedDisplay>("SpeedDisplay", game, d =>
			{
				d.control = Add<dfPanel>(d.gameObject);
				d.timeDisplay_tm = Make<TextMesh>("Speed", d.transform);
				d.speedUnitDisplay = Control<dfLabel>("Unit", d.transform, true);
				d.infoLabel = Control<dfLabel>("Info", d.transform);
			});
			hud.heightDisplay = Make<FGUIHeightDisplay>("HeightDisplay", game, d =>
			{
				d.control = Add<dfPanel>(d.gameObject);
				d.heightDisplay = Control<dfLabel>("Height", d.transform, true);
				d.unitDisplay = Control<dfLabel>("Unit", d.transform, true);
				d.infoLabel = Control<dfLabel>("Info", d.transform);
			});
			hud.coinDisplay = Make<FGUICoinsDisplay>("CoinDisplay", game, c =>
			{
				c.coinIcon = Control<dfSprite>("Icon", c.transform, true);
				c.display = EmptyLabel("Coins", c.transform);
			});
			hud.scoreDisplay = Make<FStatusDisplay>("ScoreDisplay", game, d => d.textDisplay = EmptyLabel("Score", d.transform));
			hud.statusBar = StatusBar(game);
			hud.camera_map = Make<FGUICameraMap>("MapCamera", gui.transform, m =>
			{
				m.thisCamera = Add<Camera>(m.gameObject);
				m.defaultCameraRect = new Rect(0.75f, 0.7f, 0.25f, 0.3f);
				m.playerSignPrototype = Make<FGUIMapPlayerSign>("PlayerSign", m.transform);
				m.playerSignPrototype.gameObject.SetActive(false);
			});

			Make<FGUITipController>("TipController", ui);
			PlatformTip(DoubleTapFireTip, game).Text = "Double tap the stick (or press the trigger) to fire";

			hud.controlModeHandler = Sticks(game);
			gamePanel.leftStick = hud.controlModeHandler.leftStick;
			gamePanel.rightStick = hud.controlModeHandler.rightStick;
			TrimScreens(game, hud.controlModeHandler);
			DifficultySettings_panel difficulty = Panel<DifficultySettings_panel>("DifficultyPanel", game);
			difficulty.GetComponent<dfPanel>().IsVisible = true;
			difficulty.dfFlow = Add<dfPanelFlowLayout>(difficulty.gameObject);
			difficulty.difficultyButtons = new dfButton[4];
			for (int i = 0; i < 4; i++)
			{
				difficulty.difficultyButtons[i] = ValueButton(((FDifficultyMode)i).ToString(), difficulty.transform, difficulty.gameObject, "SetDifficulty", i);
			}

			FGUIStartLocationPanel start = Panel<FGUIStartLocationPanel>("StartLocationPanel", ui);
			start.actualHomeNameDisplay = Control<dfLabel>("HomeName", start.transform, true);
			start.nextButton = Button("NextButton", start.transform, start.gameObject, "NextInList");
			start.prevButton = Button("PrevButton", start.transform, start.gameObject, "PreviousInList");
			start.goButton = Button("GoButton", start.transform, start.gameObject, "GoToActualHome");

			StreamingPanel(game);
			hud.gameEndPanel = EndPanel(ui);
			hud.pauseMenu = PauseMenu(ui);
			Entries(hud, ui);
			HudParts(hud, ui, game);
			HudPanels(hud);
		}

		/// <summary>
		/// The status bar with the elapsed and remaining timers.
		/// </summary>
		static FGUIStatusBar StatusBar(Transform parent)
		{
			FGUIStatusBar bar = Make<FGUIStatusBar>("StatusBar", parent);
			bar.mainControl = Add<dfPanel>(bar.gameObject);
			FGUIStatusDisplayType[] kinds = { FGUIStatusDisplayType.TimeElapsed, FGUIStatusDisplayType.TimeRemaining };
			bar.items = new FGUIStatusBarItem[kinds.Length];
			bar.timers = new FGUITimer[kinds.Length];
			for (int i = 0; i < kinds.Length; i++)
			{
				FGUIStatusDisplayType kind = kinds[i];
				FGUIStatusBarItem item = Make<FGUIStatusBarItem>(kind.ToString(), bar.transform, x => x.type = kind);
				item.control = Add<dfPanel>(item.gameObject);
				bar.items[i] = item;
				bar.timers[i] = Add<FGUITimer>(item.gameObject, t =>
				{
					t.statusType = kind;
					t.timeDisplay = Control<dfLabel>("Time", t.transform, true);
				});
			}
			return bar;
		}

		/// <summary>
		/// The on-screen sticks with their control modes (Mode 1 to 4); on a desktop they only show
		/// the inputs.
		/// </summary>
		static FRCControlModeHandler Sticks(Transform parent)
		{
			FRCControlModeHandler handler = Make<FRCControlModeHandler>("ControlModeHandler", parent);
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
			return handler;
		}

		/// <summary>
		/// The trim screens on the sticks, with the trim toggle and the rate button.
		/// </summary>
		static void TrimScreens(Transform parent, FRCControlModeHandler sticks)
		{
			FGUITrimInterfaceController trims = Make<FGUITrimInterfaceController>("TrimInterface", parent);
			trims.connectedJoysticks = new TouchJoystickArea[] { sticks.leftStick, sticks.rightStick };
			trims.statusDisplay = Control<dfLabel>("Status", trims.transform, true);
			trims.inputRateButton = Button("InputRateButton", trims.transform, trims.gameObject, "SwitchInputRate");
			Button("TrimButton", trims.transform, trims.gameObject, "Toggle");
			trims.horizontalTrimScreens = new FGUITrimAxis[] { TrimAxis("LeftHorizontal", trims.transform), TrimAxis("RightHorizontal", trims.transform) };
			trims.verticalTrimScreens = new FGUITrimAxis[] { TrimAxis("LeftVertical", trims.transform), TrimAxis("RightVertical", trims.transform) };
		}

		static FGUITrimAxis TrimAxis(string name, Transform parent)
		{
			dfPanel panel = Control<dfPanel>(name, parent, true);
			FGUITrimAxis axis = Add<FGUITrimAxis>(panel.gameObject);
			Controls(axis);
			Button("IncreaseButton", axis.transform, axis.gameObject, "Increase");
			Button("DecreaseButton", axis.transform, axis.gameObject, "Decrease");
			return axis;
		}

		/// <summary>
		/// The streaming debug panel, its open and apply buttons and the row it clones for each grid
		/// streamer.
		/// </summary>
		static void StreamingPanel(Transform game)
		{
			FGUI_StreamingSettingsPanel panel = Panel<FGUI_StreamingSettingsPanel>("StreamingSettings", game);
			panel.streamersPanel = Control<dfPanel>("Streamers", panel.transform, true);
			Controls(panel);
			dfPanel row = Control<dfPanel>("StreamerRow", panel.transform, true);
			row.gameObject.SetActive(false);
			panel.streamerSettingsPrototype = Add<FGUI_GridStreamer_settings>(row.gameObject, r => r.control = row);
			Controls(panel.streamerSettingsPrototype);
			Button("StreamingSettingsButton", game, panel.gameObject, "ShowPanel");
			Button("ApplyButton", panel.transform, panel.gameObject, "ApplyStreamer");
		}

		/// <summary>
		/// The end panel: the result (title, main score, status) first, then the stats with the
		/// leaderboard, retry, main menu and next buttons.
		/// </summary>
		static FGUIGameEndPanel EndPanel(Transform ui)
		{
			FGUIGameEndPanel end = Panel<FGUIGameEndPanel>("GameEndPanel", ui);
			Transform p = end.transform;
			GameObject go = end.gameObject;
			end.firstPanel = Control<dfPanel>("FirstPanel", p);
			end.secondPanel = Control<dfPanel>("SecondPanel", p);
			end.firstPanelTitle = Control<dfLabel>("Title", end.firstPanel.transform, true);
			end.firstPanelMainScoreDisp = Control<dfLabel>("MainScore", end.firstPanel.transform, true);
			end.statusDisplay = Control<dfLabel>("Status", end.firstPanel.transform, true);
			end.cupHolder = Obj("CupHolder", p).transform;
			end.firstPanelCupPos = Obj("FirstCupPos", p).transform;
			end.secondPanelCupPos = Obj("SecondCupPos", p).transform;
			Transform s = end.secondPanel.transform;
			end.title_disp = Control<dfLabel>("Title", s, true);
			end.mainScrollPanel = Control<dfScrollPanel>("Stats", s, true);
			end.scrollPanelTitleDisp = Control<dfLabel>("StatsTitle", s, true);
			end.scoreboardButton = Button("LeaderboardButton", s, go, "ShowLeaderboardButton");
			end.leftButton = Button("RetryButton", s, go, "RetryButton").GetComponent<FGUIButton>();
			end.centralButton = Button("MainMenuButton", s, go, "MainMenuButton").GetComponent<FGUIButton>();
			end.rightButton = Button("NextButton", s, go, "NextMissionButton").GetComponent<FGUIButton>();
			List<FGUIGameModeStatDisplay> stats = new List<FGUIGameModeStatDisplay>();
			for (int i = 0; i < 6; i++)
			{
				stats.Add(Make<FGUIGameModeStatDisplay>("Stat" + i, end.mainScrollPanel.transform, d =>
				{
					d.control = Add<dfPanel>(d.gameObject);
					d.nameLabel = Control<dfLabel>("Name", d.transform, true);
					d.valueLabel = Control<dfLabel>("Value", d.transform, true);
				}));
			}
			end.statsDisplay = stats.ToArray();
			return end;
		}

		static FGUIPauseMenu PauseMenu(Transform ui)
		{
			FGUIPauseMenu pause = Panel<FGUIPauseMenu>("PausePanel", ui);
			Transform p = pause.transform;
			pause.playButton = Button("PlayButton", p, pause.gameObject, "PlayButton");
			pause.playButton_label = Control<dfLabel>("Label", pause.playButton.transform, true);
			pause.vehicleResetButton = Button("VehicleResetButton", p, pause.gameObject, "VehicleResetButton");
			pause.difficultyButton = Button("DifficultyButton", p, pause.gameObject, "DifficultyButton");
			pause.vehicleButton = Button("VehicleButton", p, pause.gameObject, "VehicleButton");
			Button("RetryButton", p, pause.gameObject, "RetryButton");
			Button("MainMenuButton", p, pause.gameObject, "MainMenuButton");
			Button("SettingsButton", p, pause.gameObject, "SettingsButton");
			pause.actualUserLabel = Control<dfLabel>("UserLabel", p, true);
			pause.gameModeNameLabel = Control<dfLabel>("GameModeLabel", p, true);
			pause.scoreLabel = Control<dfLabel>("ScoreLabel", p, true);
			pause.rankLabel = Control<dfLabel>("RankLabel", p, true);
			pause.PlayButtonsPanel = Control<dfPanel>("PlayButtons", p, true);
			MultiplayerButtons(pause);
			return pause;
		}
	}
}
