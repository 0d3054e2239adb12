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
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle, Trainer());
			Resources.Register(GameCatalogue.VehiclesRoot + "/" + GameCatalogue.Vehicle + GameCatalogue.Display, TrainerDisplay());
			Resources.Register(GameCatalogue.GameModesRoot + "/" + GameCatalogue.FreeFlightPrefab, FreeFlight());
			ModePrefabs();
			Resources.Register(Shell, ShellPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + Gun, GunPrefab());
			Resources.Register(GameCatalogue.AddonsRoot + "/" + CargoBay, CargoBayPrefab());
			Resources.Register(CamerasRoot + "/" + CameraController, GameCamera());
			ActorPrefabs();
			NetworkPrefabs();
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
		/// An electric high-wing trainer: rigidbody and box, one propeller engine on the battery,
		/// the aerodynamic parts with their servos (realistic physics), the arcade flight model and
		/// the plane stabilizer.
		/// </summary>
		public static GameObject Trainer()
		{
			GameObject go = Prefab(GameCatalogue.Vehicle);
			Transform t = go.transform;
			Rigidbody rb = Add<Rigidbody>(go, r => { r.mass = 2f; r.drag = 0f; r.angularDrag = 0.5f; });
			FVehicleGraphics graphics = Make<FVehicleGraphics>("Graphics", t);
			// The bay doors the cargo bay opens.
			graphics.mainAnimation = Make<FAnimation>("BayDoors", graphics.transform, d =>
			{
				d.animation = Add<Animation>(d.gameObject);
				d.animation.AddClip(new AnimationClip(), BayDoorClip);
			});
			// The parts' colliders sit on children (FVehicleCollider handles each as a part); the
			// body's player trigger tells coins and pickups who hit them.
			BoxCollider bodyBox = Make<BoxCollider>("Body", t, c => c.size = new Vector3(12f, 2f, 9f));
			Add<FPlayerTrigger>(bodyBox.gameObject);
			// Addon bays: under the belly (cargo) and in the nose (a gun).
			Transform belly = Obj("BellyBay", t).transform;
			belly.localPosition = new Vector3(0f, -2f, 0f);
			Transform nose = Obj("NoseBay", t).transform;
			nose.localPosition = new Vector3(0f, 0f, 6f);
			FVehicleAddonController bays = Add<FVehicleAddonController>(go, c => c.addonSlots = new FVehicleAddonBay[]
			{
				new FVehicleAddonBay { holder = belly },
				new FVehicleAddonBay { holder = nose },
			});

			FElectricEngine engine = Make<FElectricEngine>("Engine", t, e =>
			{
				e.inputId = InputId.Throttle;
				e.maxForce = 300f;
				e.forceVector = Vector3.forward;
				e.torqueVector = new Vector3(0f, 0f, 0.0005f);
				e.energyDrainRate = 0.005f;
				e.noiseInDb = 90f;
				e.realisticRotation = Quaternion.identity;
				// Arcade physics tilts the thrust a little upward.
				e.arcadeRotation = Quaternion.Euler(-10f, 0f, 0f);
			});
			engine.transform.localPosition = new Vector3(0f, 0f, 4f);
			// What the guards hear (the engine, by its power) and see.
			engine.soundEmitter = Add<FSoundEmitter>(engine.gameObject);
			Add<FVisionEmitter>(go, v => v.visibilityAtOrigin = 100f);

			// Surfaces in scene units (FAerodynamicSurface.size, scaled by the part's sizeMultiplier),
			// drag coefficients along each surface's normal.
			FAerodynamicVehiclePart wing = AeroPart("Wing", t, new Vector3(0f, 0.8f, 0.3f), 0.32f, 1f);
			FAerodynamicVehiclePart aileronLeft = AeroPart("AileronLeft", t, new Vector3(-4.5f, 0.8f, -0.2f), 0.04f, 1f);
			FAerodynamicVehiclePart aileronRight = AeroPart("AileronRight", t, new Vector3(4.5f, 0.8f, -0.2f), 0.04f, 1f);
			FAerodynamicVehiclePart elevator = AeroPart("Elevator", t, new Vector3(0f, 0.2f, -4.5f), 0.08f, 1f);
			FAerodynamicVehiclePart fin = AeroPart("Fin", t, new Vector3(0f, 0.8f, -4.6f), 0.06f, 1f, FAerodynamicSurface.Orientation.XAxis);
			// A fin's span over its chord (its lift divides by pi times this ratio).
			fin.aspectRatio_Vertical = 1.5f;
			FAerodynamicVehiclePart body = AeroPart("Fuselage", t, Vector3.zero, 0.3f, 0.15f, FAerodynamicSurface.Orientation.ZAxis);
			body.surfaces[0].noLift = true;

			BasicServo[] servos =
			{
				Servo("AileronLeftServo", aileronLeft.transform, InputId.Bank, Vector3.right, 1f),
				Servo("AileronRightServo", aileronRight.transform, InputId.Bank, Vector3.right, -1f),
				Servo("ElevatorServo", elevator.transform, InputId.Pitch, Vector3.right, -1f),
				Servo("RudderServo", fin.transform, InputId.Yaw, Vector3.up, 1f),
			};

			FVehicleStabilizer_Plane stabilizer = Add<FVehicleStabilizer_Plane>(go, s =>
			{
				s.settings = new StabilizationSettings[]
				{
					Stabilization(FDifficultyMode.Beginner, new Vector3(0.6f, 0.6f, 0.6f), new Vector3(1f, 1f, 1f)),
					Stabilization(FDifficultyMode.Medium, new Vector3(0.8f, 0.8f, 0.8f), new Vector3(0.6f, 0.6f, 0.6f)),
					Stabilization(FDifficultyMode.Advanced, Vector3.one, new Vector3(0.3f, 0.3f, 0.3f)),
					Stabilization(FDifficultyMode.Pro, Vector3.one, Vector3.zero),
				};
			});

			RCPlaneArcadePhysics arcade = Add<RCPlaneArcadePhysics>(go, a =>
			{
				a.stabilizer = stabilizer;
				a.engines = new BasicEngine[] { engine };
				a.enginePowerMultiplier = 0.2f;
				a.wingspan = 46f;
				a.betterLift = true;
				a.regDrag = new Vector3(0.05f, 0.05f, 0.001f);
				a.drag = a.regDrag;
				a.stabilizingDrag = new Vector3(0.002f, 0.002f, 0f);
				a.angDrag = new Vector3(40f, 40f, 40f);
				a.elevator = 0.02f;
				a.rudder = 0.01f;
				a.ailerons = 0.02f;
				a.autoElevatorSystem = true;
			});

			Add<RCPlaneController>(go, p =>
			{
				p.type = FVehicleType.Plane;
				p.name = GameCatalogue.Vehicle;
				p.vehicleTurnOnMode = VehicleController.VehicleTurnOnMode.Simple;
				p.this_rigidbody = rb;
				p.this_transform = t;
				p.graphics = graphics;
				p.engines = new BasicEngine[] { engine };
				p.servos = servos;
				p.stabilizer = stabilizer;
				p.addonController = bays;
				p.arcadePhysicsCnt = arcade;
				p.maxHealth = 100f;
				p.collisionThreshold = 30f;
				p.groundHeightLayerMask = 1 << GameSceneBuilder.GroundLayer;
				// The air moves with the wind in realistic physics too.
				p.addWind = true;
				p.defaultControlMode = FRCControlMode.Mode2;
				p.cameraInfos = Data.New<FCameraTarget>(c =>
				{
					c.defaultSetting.targetTransform = t;
					c.defaultSetting.targetRigidbody = rb;
					c.defaultSetting.distance = 25f;
					c.defaultSetting.height = 6f;
				});
			});
			return go;
		}

		/// <summary>
		/// The trainer as the menu shows it: the painted body (its colour handler tints an instance of
		/// the paint), a stand shown in display mode and the propeller blur shown in game mode.
		/// </summary>
		public static GameObject TrainerDisplay()
		{
			GameObject go = Prefab(GameCatalogue.Vehicle + GameCatalogue.Display);
			Material paint = new Material(Shader.Find("Diffuse"));
			paint.name = "Paint";
			Make<MeshRenderer>("Body", go.transform, r => r.sharedMaterial = paint);
			GameObject stand = Obj("Stand", go.transform);
			GameObject blur = Obj("PropellerBlur", go.transform);
			Add<FCustomColorHandlerVehicle>(go, c =>
			{
				c.instanceMaterials = true;
				c.defaultColor = Color.yellow;
				c.handledMaterials = new FCustomColorHandlerMaterialInfo[] { Data.New<FCustomColorHandlerMaterialInfo>(m => { m.material = paint; m.changeColor = true; }) };
			});
			Add<FDisplayModeObject>(go, d => d.displaySetups = new FDisplayModeSetup[]
			{
				Data.New<FDisplayModeSetup>(s => { s.wantedDisplayMode = FObjectDisplayMode.Display; s.gameObjects = new GameObject[] { stand }; s.displayZoom = 0; }),
				Data.New<FDisplayModeSetup>(s => { s.wantedDisplayMode = FObjectDisplayMode.Game; s.gameObjects = new GameObject[] { blur }; }),
			});
			return go;
		}

		static FAerodynamicVehiclePart AeroPart(string name, Transform parent, Vector3 position, float size, float drag, FAerodynamicSurface.Orientation normal = FAerodynamicSurface.Orientation.YAxis)
		{
			FAerodynamicVehiclePart part = Make<FAerodynamicVehiclePart>(name, parent, a =>
			{
				a.positiveDragCoeff = Vector3.one * drag;
				a.negativeDragCoeff = a.positiveDragCoeff;
				a.surfaces = new FAerodynamicSurface[]
				{
					Data.New<FAerodynamicSurface>(s =>
					{
						s.surfaceNormal = normal;
						s.normal = normal == FAerodynamicSurface.Orientation.XAxis ? Vector3.right : normal == FAerodynamicSurface.Orientation.ZAxis ? Vector3.forward : Vector3.up;
						s.size = size;
					}),
				};
			});
			part.transform.localPosition = position;
			return part;
		}

		static BasicServo Servo(string name, Transform target, InputId input, Vector3 axis, float multiplier)
		{
			return Make<BasicServo>(name, target.parent, s =>
			{
				s.inputId = input;
				s.targetTransform = target;
				s.rotateVector = axis;
				s.minRot = -20f;
				s.maxRot = 20f;
				s.rotSpeed = 20f;
				s.inputMultiplier = multiplier;
				s.useBattery = true;
				s.energyDrainRate = 0.0005f;
			});
		}

		static StabilizationSettings Stabilization(FDifficultyMode mode, Vector3 input, Vector3 rotation)
		{
			return Data.New<StabilizationSettings>(s =>
			{
				s.difficultyMode = mode;
				s.inputStabilization = input;
				s.rotationStabilization = rotation;
			});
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
				m.guiSettings.hasMap = true;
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
	}
}
