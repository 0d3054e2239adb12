using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// A game scene: the rcp3 game scene controller with its input ids and camera loader, the ground,
	/// the vehicle homes, and the in-game HUD (FGameGUIControllerRC_plane) with its pause/start panel.
	/// The game mode and the vehicle come from Resources (Prefabs) when the scene controller asks.
	/// </summary>
	public static class GameSceneBuilder
	{
		public const string StartHome = "Runway";
		public const int GroundLayer = 11;

		public static void Build(string scene)
		{
			Make<SceneControllerGame_rcp3>("SceneController", null, s =>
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
				s.cameraLoader = CameraLoader(s.transform);
			});
			LoaderSceneBuilder.EnsurePersistentManagers();

			// The ground: raycasts (ground height) and collisions see it; nothing pushes back.
			GameObject ground = Obj("Ground");
			ground.layer = GroundLayer;
			ground.transform.position = new Vector3(0f, -1f, 0f);
			Add<BoxCollider>(ground, c => c.size = new Vector3(20000f, 2f, 20000f));

			// Vehicles start above the strip, in the air: nothing would hold them on the ground.
			VehicleHomesController homes = Make<VehicleHomesController>("VehicleHomes", null);
			FVehicleHome home = Make<FVehicleHome>(StartHome, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			Transform spawn = Obj("SpawnPosition", home.transform).transform;
			spawn.position = new Vector3(0f, 300f, 0f);
			home.spawnPosition = spawn;
			homes.homes = new FVehicleHome[] { home };

			Hud();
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
			dfGUIManager manager = Make<dfGUIManager>("UI Root", gui.transform);
			Add<dfInputManager>(manager.gameObject);
			Add<Camera>(Obj("GUI Camera", manager.transform));
			Transform ui = manager.transform;

			FGameGUIControllerRC_plane hud = Add<FGameGUIControllerRC_plane>(gui);
			hud.updateStatuses = true;
			hud.gameGUIMainPanel = Panel<FGUIBasePanel>("GameGUIPanel", ui);
			hud.missionGUIMainPanel = Panel<FGUIBasePanel>("MissionGUIPanel", ui);
			Transform game = hud.gameGUIMainPanel.transform;
			Button("PauseButton", game, gui, "PauseButton");
			Button("ResetButton", game, gui, "ResetVehicle");
			hud.cameraButton = Control<dfButton>("CameraButton", game, true);
			hud.navArrow = Make<FGUINavigationArrow>("NavigationArrow", game, n => n.graphicRoot = Obj("Arrow", n.transform));
			hud.console = Console(game);
			hud.comicBubble = Make<FGUIComicBubbleController>("ComicBubble", game);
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
			hud.pauseMenu = pause;
		}
	}
}
