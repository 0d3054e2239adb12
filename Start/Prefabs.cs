using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The prefabs the game loads from Resources, built from the game's parts and registered under
	/// their paths: the vehicle (FVehicleHandler: vehiclesRoot/name), the game mode
	/// (FGameModeHandler: gameModeRootPath/level or mode resource: free flight and the other levels'
	/// modes), the addons and the gun's shell (the addon loader), the game camera (the scene
	/// controller's camera loader), the vehicle's display model for the menu's preview, and blank
	/// art for the menu posters and photos.
	/// </summary>
	public static partial class Prefabs
	{
		public const string CamerasRoot = "Cameras";
		public const string CameraController = "CameraController";
		public const string MusicRoot = "Music";
		public const string MenuPlaylist = "Menu";
		public const string MenuTrack = "menu_theme";
		public const string FlightPlaylist = "Flight";
		public const string FlightTrack = "flight_theme";
		public const string Gun = "Gun";
		public const string CargoBay = "CargoBay";
		public const string Shell = "Bullets/Shell";
		public const float ShellDamage = 25f;
		public const string BayDoorClip = "BayDoor";

		public static void Register()
		{
			VehiclePrefabs();
			Resources.Register(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab, FreeFlight());
			ModePrefabs();
			Resources.Register(Shell, ShellPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + Gun, GunPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + CargoBay, CargoBayPrefab());
			Resources.Register(CamerasRoot + "/" + CameraController, GameCamera());
			Music(MenuTrack);
			Music(FlightTrack);
			foreach (FScenarioInfo s in GameCatalogue.Scenarios())
			{
				Poster(GameCatalogue.ScenariosRoot, s);
				Photos(s.defaulScenarioPhotos);
				foreach (FGameModeInfo m in s.gameModes)
				{
					Poster(s.gameModeRootPath, m);
					foreach (FGameModeLevelInfo l in m.levels)
					{
						Photos(l.levelScreenshots);
					}
				}
			}
		}

		static void Photos(FResource[] photos)
		{
			foreach (FResource photo in photos)
			{
				Texture2D t = new Texture2D(2, 2);
				t.name = photo.resourceName;
				Resources.Register(photo.resourcePath + "/" + photo.resourceName, t);
			}
		}

		/// <summary>
		/// A silent two-minute track (FMusicController loads Music/name).
		/// </summary>
		static void Music(string track)
		{
			Resources.Register(MusicRoot + "/" + track, AudioClip.Create(track, 44100 * 120, 2, 44100, false));
		}

		/// <summary>
		/// A playlist of one looping track, for the menu's and the game mode's playlist managers.
		/// </summary>
		public static FPlaylist Playlist(string name, string track)
		{
			return Data.New<FPlaylist>(p =>
			{
				p.playlist_name = name;
				p.ignore_daytime = true;
				p.playlist_songs = new FMusicTrack[] { Data.New<FMusicTrack>(t => { t.resource_name = track; t.loop = true; t.fade_in_speed = 1f; t.fade_out_speed = 1f; }) };
			});
		}

		/// <summary>
		/// Blank art for an item's menu poster (its display resource).
		/// </summary>
		static void Poster(string root, FGameItemBase item)
		{
			Texture2D poster = new Texture2D(2, 2);
			poster.name = item.displayResource.resourceName;
			Resources.Register(root + "/" + item.displayResource.resourceName, poster);
		}

		public static GameObject Prefab(string name)
		{
			return Obj(name, PrefabRoot.transform);
		}

		/// <summary>
		/// The free-flight game mode of the scenario: starts at the runway home without a countdown
		/// (nothing holds the plane up meanwhile), no time limit.
		/// </summary>
		public static GameObject FreeFlight()
		{
			GameObject go = Prefab(GameCatalogue.FreeFlightPrefab);
			Add<FNetView>(go);
			FGameModePlaylistManager music = Add<FGameModePlaylistManager>(go, p =>
			{
				p.playlist = new FPlaylist[] { Playlist(FlightPlaylist, FlightTrack) };
				p.gameplay_playlist = FlightPlaylist;
				p.playMusicAtStart = true;
				p.stopMusicAtEnd = true;
			});
			Add<FGameMode_FreeFlight_rcp3>(go, m =>
			{
				m.name = GameCatalogue.FreeFlight;
				m.description = "Free flight";
				m.startPositionName = GameSceneBuilder.StartHome;
				m.startCountdownTimer = 0f;
				m.allowScenarioSettings = true;
				m.allowColdFusionMode = true;
				m.retryRequiresReload = false;
				m.saveName = "FF";
				m.completeSaveId = 1;
				m.recordLastVehicleHome = true;
				m.gameModeMusic = music;
			});
			return go;
		}

		/// <summary>
		/// The other levels' game modes (GameCatalogue): the gate run, three races (the last one
		/// timed), a race whose coins come back each lap, the coin rodeo and the death match.
		/// </summary>
		static void ModePrefabs()
		{
			GameObject gateRun = ModePrefab<FGameMode_FreeFlight_rcp3>(GameCatalogue.GateRunPrefab, m =>
			{
				m.completeSaveId = 1;
				m.recordLastVehicleHome = true;
				m.requiresLandingForCompletition = true;
				m.landingBase = GameSceneBuilder.Hangar;
				m.allowNextMission = true;
			});
			gateRun.GetComponent<FGameMode>().checkpoints = new System.Collections.Generic.List<FGameModeCheckpoint> { Gate(gateRun, "Gate", new Vector3(0f, 250f, 1000f)) };

			RacePrefab(GameCatalogue.SprintPrefab, 1, 0f);
			RacePrefab(GameCatalogue.CircuitPrefab, 2, 0f);
			RacePrefab(GameCatalogue.MarathonPrefab, 3, GameCatalogue.MarathonTime);
			FGameModeSimpleRace coinRace = RacePrefab(GameCatalogue.CoinRacePrefab, 1, 0f).GetComponent<FGameModeSimpleRace>();
			coinRace.resetCoinsOnLap = true;
			coinRace.localPlayerCentric = true;
			coinRace.gatherCoinsOnAwake = true;
			FCoin coin = Child<FCoin>(coinRace.gameObject, "Coin", new Vector3(500f, 250f, 1000f), c => { c.disableAfterTrigger = true; c.useTriggererRootRigidbody = true; });
			Trigger(coin.gameObject, new Vector3(40f, 40f, 40f));

			GameObject rodeo = ModePrefab<FGameMode_CoinRodeo_rcp3>(GameCatalogue.RodeoPrefab, m =>
			{
				m.rodeoCoinScore_name = "Score";
				m.scores = new FGameModeStat[] { new FGameModeStat("Score", 0f) };
				m.coin_scoreInfos = new FGameMode_CoinRodeo_rcp3.FRodeoCoinScoreInfo[]
				{
					new FGameMode_CoinRodeo_rcp3.FRodeoCoinScoreInfo { coinId = 0, score = 500f },
					new FGameMode_CoinRodeo_rcp3.FRodeoCoinScoreInfo { coinId = 1, score = 700f },
				};
				m.startTimeoutTime = 5f;
				m.timeoutBehaviour = true;
				m.timeoutGameEnd = true;
				m.hasRodeoAchievements = true;
			});
			FGameMode_CoinRodeo_rcp3 rodeoMode = rodeo.GetComponent<FGameMode_CoinRodeo_rcp3>();
			rodeoMode.rodeoCoins = new FGameMode_CoinRodeo_coin[] { RodeoCoin(rodeoMode, 0, new Vector3(0f, 250f, 1000f)), RodeoCoin(rodeoMode, 1, new Vector3(500f, 250f, 1000f)) };
			string[] achievements = { "ach_coins100", "ach_rodeo200k", "ach_rodeo1k" };
			rodeoMode.rodeoAchievement = new FAchievementBase[achievements.Length];
			for (int i = 0; i < achievements.Length; i++)
			{
				int id = i;
				rodeoMode.rodeoAchievement[i] = Make<FAchievementBase>(achievements[i], rodeo.transform, a => { a.achievementID = achievements[id]; a.ID = id; });
			}

			ModePrefab<FGameMode_DeathMatch_rcp3>(GameCatalogue.DuelPrefab, m =>
			{
				m.killsToWin = 2;
				m.deathsToLoose = 2;
				m.playerTeams = new FTeamInfo[]
				{
					new FTeamInfo { name = "Blue", identifier = "blue" },
					new FTeamInfo { name = "Red", identifier = "red", startPositions = new string[] { GameSceneBuilder.Hangar } },
				};
				m.scores = Stats("Kills", "Deaths", "Team Kills", "Team Deaths");
			});
		}

		static FGameModeStat[] Stats(params string[] names)
		{
			FGameModeStat[] stats = new FGameModeStat[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				stats[i] = new FGameModeStat(names[i], 0f);
			}
			return stats;
		}

		/// <summary>
		/// A game mode prefab under the game modes' folder, starting at the runway after a second's
		/// countdown; its round ends for the local player.
		/// </summary>
		static GameObject ModePrefab<T>(string resource, System.Action<T> set) where T : FGameMode
		{
			GameObject go = Prefab(resource);
			Add<FNetView>(go);
			Add<T>(go, m =>
			{
				m.name = resource;
				m.saveName = resource;
				m.startPositionName = GameSceneBuilder.StartHome;
				m.startCountdownTimer = 1f;
				m.endScreenWaitTime = 2f;
				m.endType = FGameModeEndType.LocalPlayer;
				set(m);
			});
			Resources.Register(GameCatalogue.GameModesRoot + "/" + resource, go);
			return go;
		}

		/// <summary>
		/// A race of one lap through two gates, sharing the races' progress; a time limit fails it.
		/// </summary>
		static GameObject RacePrefab(string resource, int completeSaveId, float timeLimit)
		{
			GameObject race = ModePrefab<FGameModeSimpleRace>(resource, m =>
			{
				m.saveName = GameCatalogue.RaceSave;
				m.completeSaveId = completeSaveId;
				m.laps = 1;
				m.endAtFinalCheckpoint = true;
				m.allowNextMission = true;
				m.startTimeoutTime = timeLimit;
				m.timeoutBehaviour = timeLimit > 0f;
				m.timeoutGameEnd = timeLimit > 0f;
				m.scores = new FGameModeStat[]
				{
					new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time),
					new FGameModeStat("Best Lap", 0f, 0, FGameModeScoreType.Time),
					new FGameModeStat("Final Rank", 0f),
				};
			});
			race.GetComponent<FGameMode>().checkpoints = new System.Collections.Generic.List<FGameModeCheckpoint>
			{
				Gate(race, "Gate0", new Vector3(0f, 250f, 1000f)),
				Gate(race, "Gate1", new Vector3(1000f, 250f, 1000f)),
			};
			return race;
		}

		static T Child<T>(GameObject mode, string name, Vector3 position, System.Action<T> set = null) where T : Component
		{
			T c = Make<T>(name, mode.transform, set);
			c.transform.position = position;
			return c;
		}

		static FGameModeCheckpoint Gate(GameObject mode, string name, Vector3 position)
		{
			FGameModeCheckpoint gate = Child<FGameModeCheckpoint>(mode, name, position, c => c.useTriggererRootRigidbody = true);
			Trigger(gate.gameObject, new Vector3(60f, 60f, 20f));
			return gate;
		}

		static FGameMode_CoinRodeo_coin RodeoCoin(FGameMode_CoinRodeo_rcp3 rodeo, int id, Vector3 position)
		{
			FGameMode_CoinRodeo_coin coin = Child<FGameMode_CoinRodeo_coin>(rodeo.gameObject, "Coin" + id, position, c => { c.coinId = id; c.gameMode = rodeo; });
			Trigger(coin.gameObject, new Vector3(40f, 40f, 40f));
			return coin;
		}

		/// <summary>
		/// The gun's shell: a pooled rigidbody bullet.
		/// </summary>
		static GameObject ShellPrefab()
		{
			GameObject shell = Prefab("Shell");
			Add<FPoolableBehaviour>(shell);
			Add<Rigidbody>(shell, r => { r.useGravity = false; r.mass = 1f; });
			Add<SphereCollider>(shell, c => c.radius = 0.5f);
			Add<FBullet>(shell, b => { b.damage = new FDamage(ShellDamage); b.isRigidbody = true; b.power = 15000f; b.lifeSpan = 2f; });
			return shell;
		}

		/// <summary>
		/// A gun addon: fires shells from its mouth on the addon trigger.
		/// </summary>
		static GameObject GunPrefab()
		{
			GameObject gun = Prefab(Gun);
			Add<FPoolableBehaviour>(gun);
			FVehicleAddonWeapon addon = Add<FVehicleAddonWeapon>(gun, a => { a.registerInputDelegate = true; a.inputId = InputId.AddonTrigger; a.actionOnToggle = false; });
			addon.weapon = Make<FWeaponBase>("Weapon", gun.transform, w => w.clips = new System.Collections.Generic.List<FClip> { new FClip { bulletResource = Shell, fireRate = 0.2f } });
			Transform mouth = Obj("Mouth", addon.weapon.transform).transform;
			mouth.localPosition = new Vector3(0f, 0f, 1f);
			addon.weapon.fireMouths = new Transform[] { mouth };
			return gun;
		}

		/// <summary>
		/// A cargo bay addon: loads cargo in a collect zone; aim mode opens the doors, the addon
		/// trigger drops the cargo.
		/// </summary>
		static GameObject CargoBayPrefab()
		{
			GameObject bay = Prefab(CargoBay);
			Trigger(bay, new Vector3(4f, 2f, 4f));
			VehicleCargoBay cargo = Add<VehicleCargoBay>(bay, b =>
			{
				b.registerInputDelegate = true;
				b.switchInput = true;
				b.bayDoorAnimation = BayDoorClip;
				b.aimModeCameraInfos = Data.New<FCameraTarget>();
				b.actionOnToggle = false;
			});
			Transform drop = Obj("DropFrom", bay.transform).transform;
			drop.localPosition = new Vector3(0f, -3f, 0f);
			cargo.dropFromPosition = drop;
			return bay;
		}

		/// <summary>
		/// The game camera controller with one follow camera.
		/// </summary>
		public static GameObject GameCamera()
		{
			GameObject go = Prefab(CameraController);
			Camera camera = Make<Camera>("FollowCamera", go.transform);
			Add<AudioListener>(camera.gameObject);
			Add<Rigidbody>(camera.gameObject, r => { r.isKinematic = true; r.useGravity = false; });
			FGameCameraFollow follow = Add<FGameCameraFollow>(camera.gameObject, f =>
			{
				f.name = "Follow";
				f.displayName = "Follow";
				f.type = FCameraType.Follow;
				f.cameraObject = camera.gameObject;
				f.mainCamera = new Camera[] { camera };
				f.canLookBack = true;
				f.minFOV = 60f;
				f.maxFov = 60f;
			});
			Add<FCameraController>(go, c => c.availableCameras = new FGameCamera[] { follow });
			return go;
		}
	}
}
