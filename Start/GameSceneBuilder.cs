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

			// Vehicles start above the strip, flying.
			VehicleHomesController homes = Make<VehicleHomesController>("VehicleHomes", null);
			FVehicleHome home = Make<FVehicleHome>(StartHome, homes.transform, h => h.vehicleTypes = new FVehicleType[] { FVehicleType.Plane });
			Transform spawn = Obj("SpawnPosition", home.transform).transform;
			spawn.position = new Vector3(0f, 60f, 0f);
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
			hud.console = Make<FGUIMessageConsole>("MessageConsole", game);
			hud.comicBubble = Make<FGUIComicBubbleController>("ComicBubble", game);
			hud.generalLoadingPanel = Panel<FGUIGeneralLoadingPanel>("GeneralLoadingPanel", ui);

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
