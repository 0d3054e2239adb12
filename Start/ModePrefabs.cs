using System.Collections.Generic;
using UnityEngine;
using static Start.GameHost;

namespace Start
{
	/// <summary>
	/// The game mode prefabs of the catalogue's levels (GameCatalogue), registered under the game
	/// modes' folder, each with the objects its rules use: the flight school's lessons (camera spots
	/// and overlays, checkpoints sending the lesson's steps, gates), the gate run, three races (the
	/// last one timed) and the race against an AI helicopter (AiRace), a race whose coins come back
	/// each lap, the coin rodeo, the airbus route over the scene's landing strips, the road runner
	/// (the scene's road), the cargo mission (its briefing, collect and drop zones and crate, a
	/// cargo bay handed to the vehicle), the rocket launch (its briefing, launch button, payload,
	/// the shooter's property and cinematic spots), the carrier operations (starting on the
	/// carrier's catapult), the multiplayer free flight and the death match
	/// (its pilots armed with the gun, the missiles and the IR gun); both multiplayer modes show the
	/// pilots' names over their vehicles.
	/// </summary>
	public static partial class Prefabs
	{
		public const float CargoLoadTime = 1f;
		static readonly Vector3 PayloadField = new Vector3(-100f, 0f, 2500f);
		static readonly Vector3 ShooterProperty = new Vector3(-100f, 0f, 1250f);

		static void ModePrefabs()
		{
			FlightSchool();

			GameObject gateRun = ModePrefab<FGameMode_FreeFlight_rcp3>(GameCatalogue.GateRunPrefab, m =>
			{
				m.completeSaveId = 1;
				m.recordLastVehicleHome = true;
				m.requiresLandingForCompletition = true;
				m.landingBase = GameSceneBuilder.Hangar;
				m.allowNextMission = true;
			});
			gateRun.GetComponent<FGameMode>().checkpoints = new List<FGameModeCheckpoint> { Gate(gateRun, "Gate", new Vector3(0f, 250f, 1000f)) };

			RacePrefab(GameCatalogue.SprintPrefab, GameCatalogue.RaceSave, 1, 0f);
			RacePrefab(GameCatalogue.CircuitPrefab, GameCatalogue.RaceSave, 2, 0f);
			RacePrefab(GameCatalogue.MarathonPrefab, GameCatalogue.RaceSave, 3, GameCatalogue.MarathonTime);
			AiRace();
			FGameModeSimpleRace coinRace = RacePrefab(GameCatalogue.CoinRacePrefab, GameCatalogue.CoinRacePrefab, 1, 0f).GetComponent<FGameModeSimpleRace>();
			coinRace.resetCoinsOnLap = true;
			coinRace.localPlayerCentric = true;
			coinRace.gatherCoinsOnAwake = true;
			FCoin coin = Child<FCoin>(coinRace.gameObject, "Coin", new Vector3(500f, 250f, 1000f), c => { c.disableAfterTrigger = true; c.useTriggererRootRigidbody = true; });
			Trigger(coin.gameObject, new Vector3(40f, 40f, 40f));

			GameObject rodeo = ModePrefab<FGameMode_CoinRodeo_rcp3>(GameCatalogue.RodeoPrefab, m =>
			{
				m.completeSaveId = 1;
				m.rodeoCoinScore_name = "Score";
				m.scores = new FGameModeStat[] { new FGameModeStat("Score", 0f) { leaderboardId = GameCatalogue.RodeoBoard } };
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
			rodeoMode.rodeoAchievement = Achievements(rodeo, "ach_coins100", "ach_rodeo200k", "ach_rodeo1k");
			rodeoMode.coinSoundCreator = CoinSound(rodeo, rodeoMode.rodeoCoins.Length);

			ModePrefab<FGameMode_Airbus>(GameCatalogue.AirbusPrefab, m =>
			{
				m.completeSaveId = 1;
				m.startTimeoutTime = 90f;
				m.timeoutBehaviour = true;
				m.timeoutGameEnd = true;
				m.scores = new FGameModeStat[] { new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time) };
				// The hangar's strip first (reaching it adds a minute), then the farm strip.
				m.landingStrips = new FGameMode_Airbus.LandingStripInfo[]
				{
					new FGameMode_Airbus.LandingStripInfo { name = GameSceneBuilder.Hangar, timeToAdd = 60f },
					new FGameMode_Airbus.LandingStripInfo { name = GameSceneBuilder.FarmStrip },
				};
			});

			ModePrefab<FGameMode_RoadRunner_rcp3>(GameCatalogue.RoadRunnerPrefab, m =>
			{
				m.completeSaveId = 1;
				m.roadLayerName = GameSceneBuilder.RoadLayerName;
				m.roadRunner_scoreName = "Score";
				m.scores = new FGameModeStat[] { new FGameModeStat("Score", 0f) };
				// Points a second at half the flight height and at full speed, scored frame by frame
				// (fractions carry over to later frames).
				m.minHeightScore = 300f;
				m.maxSpeed_ms_Score = 600f;
			});

			CargoMission();
			RocketLaunch();
			// The carrier's operations: the round starts on its catapult.
			ModePrefab<FGameMode_CarrierOps>(GameCatalogue.CarrierOpsPrefab, m => m.startPositionName = GameSceneBuilder.Carrier);

			GameObject formation = ModePrefab<FGameMode_FreeFlightMultiplayer_rcp3>(GameCatalogue.FormationPrefab, m => { m.recordLastVehicleHome = true; m.playerNamesDisp_prototype = NameTag(); });
			formation.GetComponent<FGameMode_FreeFlightMultiplayer_rcp3>().formationStep1Achievement = Achievements(formation, "ach_formation2", "ach_formation3", "ach_formation4");

			ModePrefab<FGameMode_DeathMatch_rcp3>(GameCatalogue.DuelPrefab, m =>
			{
				m.completeSaveId = 1;
				m.killsToWin = 2;
				m.deathsToLoose = 2;
				m.playerTeams = new FTeamInfo[]
				{
					new FTeamInfo { name = "Blue", identifier = "blue" },
					new FTeamInfo { name = "Red", identifier = "red", startPositions = new string[] { GameSceneBuilder.Hangar } },
				};
				m.scores = Stats("Kills", "Deaths", "Team Kills", "Team Deaths");
				// The gun in the nose bay, the missiles and the IR gun under the wings (the addon trigger
				// fires the one the addon cycle picks); the pilots' names over their vehicles.
				m.addonResourcesName = new string[] { null, Gun, MissileLauncher, IRGun };
				m.playerNamesDisp_prototype = NameTag();
				// The HUD's arrows to the other pilots and to a missile locked on the pilot.
				m.guiSettings.targetsDisplay = true;
				m.scores[0].leaderboardId = GameCatalogue.DuelBoard;
			});
		}

		/// <summary>
		/// The flight school's lessons, sharing its progress: the pre-flight checks and first climb
		/// (camera spots around the plane at the runway and the sticks' overlays), the first flight
		/// (checkpoints that each send the lesson its next step, then the landing at the hangar) and
		/// the sticks in Mode 2 (three gates).
		/// </summary>
		static void FlightSchool()
		{
			GameObject lesson1 = ModePrefab<FGameMode_Tutorial1_rcp>(GameCatalogue.Lesson1Prefab, m => SchoolLesson(m, 1));
			Vector3 plane = new Vector3(0f, 300f, 0f);
			Vector3[] spots = { new Vector3(0f, 306f, -30f), new Vector3(0f, 304f, -12f), new Vector3(10f, 304f, 0f), new Vector3(-6f, 303f, -10f), new Vector3(0f, 303f, 12f), new Vector3(8f, 306f, -16f) };
			FGameMode_Tutorial1_rcp tutorial1 = lesson1.GetComponent<FGameMode_Tutorial1_rcp>();
			tutorial1.cameraPositions_tr = new Transform[spots.Length];
			for (int i = 0; i < spots.Length; i++)
			{
				Transform spot = Spot(lesson1, "CameraSpot" + i, spots[i]);
				spot.LookAt(plane);
				tutorial1.cameraPositions_tr[i] = spot;
			}
			tutorial1.overlayGUI_groups = new GameObject[] { Obj("PitchOverlay", lesson1.transform), Obj("RollOverlay", lesson1.transform), Obj("YawOverlay", lesson1.transform) };

			GameObject lesson2 = ModePrefab<FGameMode_Tutorial2_rcp>(GameCatalogue.Lesson2Prefab, m =>
			{
				SchoolLesson(m, 2);
				m.landingStripName = GameSceneBuilder.Hangar;
			});
			// Take-off, a climbing turn round to the hangar, the approach path's marker.
			Vector3[] checkpoints = { new Vector3(0f, 350f, 800f), new Vector3(0f, 450f, 1800f), new Vector3(800f, 500f, 2400f), new Vector3(1800f, 500f, 1800f), new Vector3(2400f, 400f, 900f), new Vector3(2000f, 300f, 600f), new Vector3(2000f, 150f, 300f) };
			GameObject[] tutorialCheckpoints = new GameObject[checkpoints.Length];
			for (int i = 0; i < checkpoints.Length; i++)
			{
				tutorialCheckpoints[i] = Spot(lesson2, "Checkpoint" + i, checkpoints[i]).gameObject;
				if (i < checkpoints.Length - 1)
				{
					string step = "Step" + (i + 1);
					Trigger(tutorialCheckpoints[i], new Vector3(60f, 60f, 60f));
					Add<FTrigger>(tutorialCheckpoints[i], t =>
					{
						t.useTriggererRootRigidbody = true;
						t.disableAfterTrigger = true;
						t.messages.messages = new FGeneralObjMessage[] { new FGeneralObjMessage { tgtObj = lesson2, message = step } };
					});
				}
			}
			lesson2.GetComponent<FGameMode_Tutorial2_rcp>().tutorial_checkpoints = tutorialCheckpoints;

			GameObject lesson3 = ModePrefab<FGameModeFlightSchoolLesson1>(GameCatalogue.Lesson3Prefab, m =>
			{
				SchoolLesson(m, 3);
				m.endAtFinalCheckpoint = true;
			});
			lesson3.GetComponent<FGameMode>().checkpoints = new List<FGameModeCheckpoint>
			{
				Gate(lesson3, "Gate0", new Vector3(0f, 350f, 800f)),
				Gate(lesson3, "Gate1", new Vector3(0f, 400f, 1600f)),
				Gate(lesson3, "Gate2", new Vector3(600f, 400f, 2200f)),
			};
		}

		static void SchoolLesson(FGameMode m, int lesson)
		{
			// The lessons keep the screen to their overlays and sticks.
			m.guiSettings.hasMap = false;
			m.saveName = GameCatalogue.SchoolSave;
			m.completeSaveId = lesson;
			m.allowNextMission = true;
		}

		/// <summary>
		/// The cargo mission, with its briefing (the round starts once it is read, or on Play): the
		/// crate waits in the collect zone; loaded into the cargo bay the mode hands the vehicle, it
		/// is dropped over the drop zone, whose objective completes the round; the time limit fails
		/// it.
		/// </summary>
		static void CargoMission()
		{
			GameObject go = ModePrefab<FGameModeMissionCargo>(GameCatalogue.CargoPrefab, m =>
			{
				m.completeSaveId = 1;
				m.addonHandling = FVehicleAddonMode.GameMode;
				m.addonResourcesName = new string[] { CargoBay };
				m.startTimeoutTime = 180f;
				m.timeoutBehaviour = true;
				m.timeoutGameEnd = true;
				m.scores = new FGameModeStat[] { new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time) };
				m.startAfterMissionInfos = true;
			});
			FGameModeMissionCargo mode = go.GetComponent<FGameModeMissionCargo>();
			mode.missionInfos = Briefing(go, "A crate waits at the barn north of the runway: fly into its zone and hold there while the bay loads it.",
				"Fly on north to the field, open the bay (aim mode) over it and drop the crate (addon trigger) before the time is up.");
			CargoCollectZone collect = Zone<CargoCollectZone>(go, "CollectZone", new Vector3(0f, 0f, 1500f));
			CargoDropZone drop = Zone<CargoDropZone>(go, "DropZone", new Vector3(0f, 0f, 3000f));
			GameObject crate = Obj("Crate", go.transform);
			crate.transform.position = collect.transform.position + new Vector3(0f, 2f, 0f);
			Add<Rigidbody>(crate, r => { r.isKinematic = true; r.mass = 1f; });
			Add<CargoPayload>(crate, c =>
			{
				c.thisCollider = Add<BoxCollider>(crate, b => b.size = new Vector3(4f, 4f, 4f));
				c.dropAreaLayer = 1 << drop.gameObject.layer;
				c.dropAreaName = drop.name;
			});
			collect.cargoToLoad = new GameObject[] { crate };
			collect.loadTime = CargoLoadTime;
			collect.gameModeController = mode;
			collect.dropZone = drop;
			drop.wantedCargos = 1;
			drop.collectZone = collect;
			drop.gameModeController = mode;
			drop.areaObjective = Add<FGameModeAreaObjective>(drop.gameObject, a => a.completesGameMode = true);
		}

		/// <summary>
		/// A zone of the cargo mission: a tall trigger column standing on the ground at position.
		/// </summary>
		static T Zone<T>(GameObject mode, string name, Vector3 position) where T : Component
		{
			T zone = Child<T>(mode, name, position);
			Trigger(zone.gameObject, new Vector3(200f, 1200f, 200f), new Vector3(0f, 600f, 0f));
			return zone;
		}

		/// <summary>
		/// The rocket launch mission for a helicopter: its briefing, read on the start panel, leads
		/// to the launch view (the cinematic camera on the rocket and the launch button the mode
		/// puts on the mission panel, which starts the gameplay). The payload comes down in the north
		/// field, where the cargo bay the mode hands the helicopter loads it; loaded, it opens the
		/// shooter's property on the way home to the helipad, and flying into it plays the ending:
		/// the cinematic of the shooter, the explosion and the end of the round.
		/// </summary>
		static void RocketLaunch()
		{
			GameObject go = ModePrefab<FGameModeMissionRocketLaunch>(GameCatalogue.RocketLaunchPrefab, m =>
			{
				m.completeSaveId = 1;
				m.launchButtonGUIPosition = new Vector2(20f, 20f);
				m.addonResourcesName = new string[] { CargoBay };
			});
			FGameModeMissionRocketLaunch mode = go.GetComponent<FGameModeMissionRocketLaunch>();
			mode.missionInfos = Briefing(go, "The rocket stands on its pad east of the runway. Read on, then press Launch.",
				"Its payload comes down in the north field: load it into the cargo bay and bring it home to the helipad.");
			mode.launchButton = Button("LaunchButton", go.transform, go, "GameplayStart");
			Transform rocket = Spot(go, "Rocket", new Vector3(400f, 0f, 400f));
			mode.cameraLaunchPosition = Spot(go, "LaunchCameraSpot", new Vector3(300f, 50f, 0f));
			mode.launchCameraTarget = Data.New<FCameraTargetInfo>(c => c.targetTransform = rocket);
			mode.payloadTarget = Spot(go, "PayloadLanding", PayloadField);
			Transform shooter = Spot(go, "Shooter", ShooterProperty + new Vector3(-300f, 0f, 0f));
			mode.balmerMessageReceiver = shooter.gameObject;
			mode.balmerCameraTarget = Data.New<FCameraTargetInfo>(c => c.targetTransform = shooter);
			mode.balmerShootingCameraPosition = Spot(go, "ShooterCameraSpot", shooter.position + new Vector3(50f, 20f, -50f));
			mode.heliExplosion = Obj("HeliExplosion", go.transform);
			AudioSource bang = Add<AudioSource>(mode.heliExplosion, a => { a.playOnAwake = false; a.clip = AudioClip.Create("explosion", 44100, 1, 44100, false); });
			Add<FGeneralSoundEmitter>(mode.heliExplosion, e => e.audioSource = bang);
			mode.heliExplosion.SetActive(false);
			mode.finalHeliCameraTarget = Data.New<FCameraTargetInfo>();
			mode.finalHeliCameraPos = Spot(go, "FinalCameraSpot", shooter.position + new Vector3(100f, 60f, -100f));

			// The shooter's property across the way home, shut until the payload is loaded.
			GameObject property = Obj("ShooterProperty", go.transform);
			property.layer = GameSceneBuilder.IgnoreRaycastLayer;
			property.transform.position = ShooterProperty;
			Trigger(property, new Vector3(1200f, 2000f, 200f), new Vector3(0f, 1000f, 0f));
			Add<FTrigger>(property, t =>
			{
				t.useTriggererRootRigidbody = true;
				t.disableAfterTrigger = true;
				t.messages.messages = new FGeneralObjMessage[] { new FGeneralObjMessage { tgtObj = go, message = "BalmerShootScene" } };
			});
			property.SetActive(false);

			CargoCollectZone field = Zone<CargoCollectZone>(go, "PayloadField", PayloadField);
			GameObject payload = Obj("Payload", go.transform);
			payload.transform.position = PayloadField + new Vector3(0f, 2f, 0f);
			Add<Rigidbody>(payload, r => { r.isKinematic = true; r.mass = 1f; });
			Add<CargoPayload>(payload, c =>
			{
				c.thisCollider = Add<BoxCollider>(payload, b => b.size = new Vector3(4f, 4f, 4f));
				// Loaded (a copy in the bay, whose messages go out before its Start), it tells the
				// mode and opens the property.
				c.onHookedMessage.messages = new FGeneralObjMessage[]
				{
					new FGeneralObjMessage { tgtObj = go, message = "CargoHooked", ready = true },
					new FGeneralObjMessage { tgtObj = property, targetGOAction = FGeneralGOHandling.Activate, ready = true },
				};
			});
			field.cargoToLoad = new GameObject[] { payload };
			field.loadTime = CargoLoadTime;
			// Home, where the navigation arrow points once the payload is loaded.
			field.dropZone = Child<CargoDropZone>(go, "Home", GameSceneBuilder.HelipadPosition, d => d.collectZone = field);
		}

		/// <summary>
		/// A mode's briefing: a page (hidden, the mission panel shows it) with each text, under the
		/// title the mission panel gives each page (the mode's and the level's names).
		/// </summary>
		static dfPanel[] Briefing(GameObject mode, params string[] texts)
		{
			dfPanel[] pages = new dfPanel[texts.Length];
			for (int i = 0; i < texts.Length; i++)
			{
				pages[i] = Control<dfPanel>("BriefingPage" + i, mode.transform);
				Add<FGUIBlueprintPanel>(pages[i].gameObject).dfTitle = Control<dfLabel>("Title", pages[i].transform, true);
				Control<dfLabel>("Text", pages[i].transform, true).Text = texts[i];
			}
			return pages;
		}

		static FAchievementBase[] Achievements(GameObject mode, params string[] ids)
		{
			FAchievementBase[] achievements = new FAchievementBase[ids.Length];
			for (int i = 0; i < ids.Length; i++)
			{
				int id = i;
				achievements[i] = Make<FAchievementBase>(ids[i], mode.transform, a => { a.achievementID = ids[id]; a.ID = id; });
			}
			return achievements;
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
		/// The flight music of a game mode: played from the start, stopped at the end.
		/// </summary>
		static FGameModePlaylistManager ModeMusic(GameObject go)
		{
			return Add<FGameModePlaylistManager>(go, p =>
			{
				p.playlist = new FPlaylist[] { Playlist(FlightPlaylist, FlightTrack) };
				p.gameplay_playlist = FlightPlaylist;
				p.playMusicAtStart = true;
				p.stopMusicAtEnd = true;
			});
		}

		/// <summary>
		/// A game mode prefab under the game modes' folder with its music and the map, starting at
		/// the runway after a second's countdown; its round ends for the local player.
		/// </summary>
		static GameObject ModePrefab<T>(string resource, System.Action<T> set) where T : FGameMode
		{
			GameObject go = Prefab(resource);
			Add<FNetView>(go);
			FGameModePlaylistManager music = ModeMusic(go);
			Add<T>(go, m =>
			{
				m.name = resource;
				m.saveName = resource;
				m.startPositionName = GameSceneBuilder.StartHome;
				m.startCountdownTimer = 1f;
				m.endScreenWaitTime = 2f;
				m.endType = FGameModeEndType.LocalPlayer;
				m.gameModeMusic = music;
				m.guiSettings.hasMap = true;
				set(m);
			});
			Resources.Register(GameCatalogue.GameModesRoot + "/" + resource, go);
			return go;
		}

		static GameObject RacePrefab(string resource, string save, int completeSaveId, float timeLimit)
		{
			return RacePrefab<FGameModeSimpleRace>(resource, save, completeSaveId, timeLimit, new Vector3(0f, 250f, 1000f), new Vector3(1000f, 250f, 1000f));
		}

		/// <summary>
		/// A race through two gates, two timed laps (the race ends once a racer's laps pass laps = 1),
		/// saving its progress under save; a time limit fails it.
		/// </summary>
		static GameObject RacePrefab<T>(string resource, string save, int completeSaveId, float timeLimit, Vector3 gate0, Vector3 gate1) where T : FGameModeSimpleRace
		{
			GameObject race = ModePrefab<T>(resource, m =>
			{
				m.saveName = save;
				m.completeSaveId = completeSaveId;
				m.laps = 1;
				m.useStartLights = true;
				m.endAtFinalCheckpoint = true;
				m.allowNextMission = true;
				m.startTimeoutTime = timeLimit;
				m.timeoutBehaviour = timeLimit > 0f;
				m.timeoutGameEnd = timeLimit > 0f;
				m.scores = new FGameModeStat[]
				{
					new FGameModeStat("Total Time", 0f, 0, FGameModeScoreType.Time) { leaderboardId = GameCatalogue.TimeBoard(resource) },
					new FGameModeStat("Best Lap", 0f, 0, FGameModeScoreType.Time),
					new FGameModeStat("Final Rank", 0f),
				};
			});
			race.GetComponent<FGameMode>().checkpoints = new List<FGameModeCheckpoint>
			{
				Gate(race, "Gate0", gate0),
				Gate(race, "Gate1", gate1),
			};
			return race;
		}

		static T Child<T>(GameObject mode, string name, Vector3 position, System.Action<T> set = null) where T : Component
		{
			T c = Make<T>(name, mode.transform, set);
			c.transform.position = position;
			return c;
		}

		static Transform Spot(GameObject mode, string name, Vector3 position)
		{
			Transform t = Obj(name, mode.transform).transform;
			t.position = position;
			return t;
		}

		static FGameModeCheckpoint Gate(GameObject mode, string name, Vector3 position)
		{
			FGameModeCheckpoint gate = Child<FGameModeCheckpoint>(mode, name, position, c => c.useTriggererRootRigidbody = true);
			Trigger(gate.gameObject, new Vector3(60f, 60f, 20f));
			return gate;
		}

		/// <summary>
		/// The rodeo coins' sound: a chime for each coin, its pitch rising while coins come within
		/// two seconds of each other.
		/// </summary>
		static FCheckPointSoundCreator CoinSound(GameObject mode, int coins)
		{
			FGeneralSoundEmitter emitter = Emitter(Obj("CoinSound", mode.transform), FAudioLayer.Effects);
			return Add<FCheckPointSoundCreator>(emitter.gameObject, c =>
			{
				c.emitter = emitter;
				c.isCoin = true;
				c.coinMaxPitch = 1.5f;
				c.maxtime = 2f;
				c.timeSpan = 2f;
				c.soundSpans = new FSound[coins];
				for (int i = 0; i < coins; i++)
				{
					c.soundSpans[i] = new FSound { clip = AudioClip.Create("Coin" + i, 44100, 1, 44100, false) };
				}
			});
		}

		static FGameMode_CoinRodeo_coin RodeoCoin(FGameMode_CoinRodeo_rcp3 rodeo, int id, Vector3 position)
		{
			FGameMode_CoinRodeo_coin coin = Child<FGameMode_CoinRodeo_coin>(rodeo.gameObject, "Coin" + id, position, c => { c.coinId = id; c.gameMode = rodeo; });
			Trigger(coin.gameObject, new Vector3(40f, 40f, 40f));
			return coin;
		}
	}
}
