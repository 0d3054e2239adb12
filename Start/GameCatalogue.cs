using System.Collections.Generic;

namespace Start
{
	/// <summary>
	/// FGameData's entries as the game's data prefab holds them: the scenarios with their game modes
	/// and levels, and the vehicles. Resource names are the prefabs Prefabs registers.
	/// </summary>
	public static partial class GameCatalogue
	{
		public const string ScenariosRoot = "Scenarios";
		public const string VehiclesRoot = "Vehicles";
		public const string AddonsRoot = "Addons";
		public const string GameModesRoot = "GameModes";
		public const string PhotosRoot = "Photos";

		public const string Scenario = "Airfield";
		public const string FreeFlight = "Free Flight";
		public const string FreeFlightPrefab = "FreeFlight_rcp3";
		public const string Level = "Morning";
		public const string GateRun = "Gate Run";
		public const string GateRunPrefab = "GateRun";
		public const string Race = "Race";
		public const string Sprint = "Sprint";
		public const string Circuit = "Circuit";
		public const string Marathon = "Marathon";
		public const string SprintPrefab = "Race_Sprint";
		public const string CircuitPrefab = "Race_Circuit";
		public const string MarathonPrefab = "Race_Marathon";
		/// <summary>The races' progress: the last race completed (its completeSaveId) opens the next.</summary>
		public const string RaceSave = "RaceProgress";
		public const float MarathonTime = 5f;
		public const string RotorRace = "Rotor Race";
		public const string RotorRacePrefab = "Race_Rotor";
		public const string Rodeo = "Coin Rodeo";
		public const string RodeoLevel = "Rodeo";
		public const string RodeoPrefab = "Rodeo";
		public const string CoinRace = "Coin Race";
		public const string CoinRacePrefab = "CoinRace";
		public const string Duel = "Death Match";
		public const string DuelLevel = "Duel";
		public const string DuelPrefab = "Duel";
		public const string FlightSchool = "Flight School";
		public const string Lesson1 = "Lesson 1";
		public const string Lesson2 = "Lesson 2";
		public const string Lesson3 = "Lesson 3";
		public const string Lesson1Prefab = "Tutorial1";
		public const string Lesson2Prefab = "Tutorial2";
		public const string Lesson3Prefab = "FlightSchoolLesson1";
		/// <summary>The flight school's progress: each lesson completed opens the next, the first one the glider.</summary>
		public const string SchoolSave = "FlightSchool";
		public const string Airbus = "Airbus";
		public const string AirbusPrefab = "Airbus";
		public const string RoadRunner = "Road Runner";
		public const string RoadRunnerPrefab = "RoadRunner";
		public const string Cargo = "Cargo";
		public const string CargoPrefab = "Cargo";
		public const string RocketLaunch = "Rocket Launch";
		public const string RocketLaunchPrefab = "RocketLaunch";
		public const string CarrierOps = "Carrier Ops";
		public const string CarrierOpsPrefab = "CarrierOps";
		public const string Formation = "Formation Flight";
		public const string FormationPrefab = "FreeFlightMultiplayer_rcp3";

		public const string Vehicle = "Trainer";
		public const string Racer = "Racer";
		public const string Glider = "Glider";
		public const string RacerStoreId = "com.rcplane3.racer";
		public const string RacerPurchaseId = "rcp3_racer";
		public static readonly string[] Liveries = { "Club", "Sunburst", "Night Flyer" };
		public const string Poster = "_poster";
		public const string Display = "_display";

		public static FScenarioInfo[] Scenarios()
		{
			FGameModeLevelInfo level = Data.New<FGameModeLevelInfo>(l =>
			{
				l.name = Level;
				l.description = "Free flight over the airfield.";
				l.scenarioSettings.dayTime = GameSceneBuilder.Morning;
				l.vehicleType = new FVehicleType[] { FVehicleType.Plane, FVehicleType.Heli };
				l.scenarioSettings.startingHeliPad = GameSceneBuilder.Helipad;
				l.scenarioSettings.allowVehicleHomeChange = true;
				l.multiplayerType = FGameItemMultiplayerType.Both;
				l.availableInMultiplayer = true;
				l.levelScreenshots = Photos(Level, 2);
			});
			FGameModeInfo freeFlight = Data.New<FGameModeInfo>(m =>
			{
				m.name = FreeFlight;
				m.description = "Fly where you like, as long as you like.";
				m.type = FGameItemType.GameMode;
				m.mainResource.resourceName = FreeFlightPrefab;
				m.displayResource.resourceName = FreeFlightPrefab + Poster;
				m.multiplayerType = FGameItemMultiplayerType.Both;
				m.levels = new FGameModeLevelInfo[] { level };
			});
			FGameModeLevelInfo circuit = LockBehind(NewLevel(Circuit, CircuitPrefab), RaceSave, 1);
			FGameModeLevelInfo marathon = LockBehind(NewLevel(Marathon, MarathonPrefab), RaceSave, 2);
			FGameModeLevelInfo lesson2 = LockBehind(NewLevel(Lesson2, Lesson2Prefab), SchoolSave, 1);
			FGameModeLevelInfo lesson3 = LockBehind(NewLevel(Lesson3, Lesson3Prefab), SchoolSave, 2);
			// The third lesson teaches the sticks of any vehicle (bank "on vehicles that support it").
			lesson3.vehicleType = new FVehicleType[] { FVehicleType.Plane, FVehicleType.Heli };
			// The launch mission's pilot flies a helicopter (FGameModeMissionRocketLaunch.BalmerShootScene).
			FGameModeLevelInfo rocketLaunch = NewLevel(RocketLaunch, RocketLaunchPrefab);
			rocketLaunch.vehicleType = new FVehicleType[] { FVehicleType.Heli };
			rocketLaunch.scenarioSettings.startingHeliPad = GameSceneBuilder.Helipad;
			FScenarioInfo airfield = Data.New<FScenarioInfo>(s =>
			{
				s.name = Scenario;
				s.description = "A grass strip between fields and woods.";
				s.type = FGameItemType.Scenario;
				s.scenarioScene = Scenario;
				s.displayResource.resourceName = Scenario + Poster;
				s.defaulScenarioPhotos = Photos(Scenario, 2);
				s.gameModeRootPath = GameModesRoot;
				s.gameModes = new FGameModeInfo[]
				{
					freeFlight,
					Mode(FlightSchool, "Three lessons, each opening the next: the sticks, the first flight and landing, the sticks in Mode 2.", Offline,
						NewLevel(Lesson1, Lesson1Prefab), lesson2, lesson3),
					Mode(GateRun, "Fly through the gate, then land at the hangar.", Offline, NewLevel(GateRun, GateRunPrefab)),
					Mode(Race, "Three gates races, each opening the next, and the gates against an AI helicopter.", FGameItemMultiplayerType.Both,
						NewLevel(Sprint, SprintPrefab), circuit, marathon, NewLevel(RotorRace, RotorRacePrefab)),
					Mode(Rodeo, "Each coin scores once before the time is up.", Offline, NewLevel(RodeoLevel, RodeoPrefab)),
					Mode(CoinRace, "A lap through the gates; the coin comes back each lap.", Offline, NewLevel(CoinRace, CoinRacePrefab)),
					Mode(Airbus, "Land on each strip in turn before the time is up.", Offline, NewLevel(Airbus, AirbusPrefab)),
					Mode(RoadRunner, "Fly low and fast over the road; the run ends once you stay off it too long.", Offline, NewLevel(RoadRunner, RoadRunnerPrefab)),
					Mode(Cargo, "Load the crate at the barn and drop it on the field.", Offline, NewLevel(Cargo, CargoPrefab)),
					Mode(RocketLaunch, "Launch the rocket, then fetch its payload.", Offline, rocketLaunch),
					Mode(CarrierOps, "Launch from the carrier's catapult at full throttle and land back on its deck, where the arrestor cables catch your tail hook.", Offline,
						NewLevel(CarrierOps, CarrierOpsPrefab)),
					Mode(Formation, "Free flight with other pilots; fly close together to earn the formation badges.", Online, NewLevel(Formation, FormationPrefab)),
					Mode(Duel, "Two kills win, two deaths lose.", Online, NewLevel(DuelLevel, DuelPrefab)),
				};
				ModeScoreboards(s.gameModes);
			});
			FScenarioInfo[] scenarios = { airfield, PlanetScenario(freeFlight) };
			foreach (FScenarioInfo s in scenarios)
			{
				// The series' scenario select panel loads the poster from the resource's own path.
				s.displayResource.resourcePath = ScenariosRoot;
			}
			return scenarios;
		}

		public static FVehicleInfo[] Vehicles()
		{
			// The trainer's liveries, by name (the showroom's livery panel lists them).
			FVehicleInfo trainer = Plane(Vehicle, "High wing electric trainer.", v => v.availableLiveries = Liveries);
			// Two more planes (the trainer's build for now): the racer, sold in the store as a bundle,
			// and the glider, opened by the flight school.
			FVehicleInfo racer = Plane(Racer, "The aerobatic racer.", v =>
			{
				v.inApp.isBundle = true;
				v.inApp.item.active = true;
				v.inApp.item.fPurchaseId = RacerPurchaseId;
			});
			FVehicleInfo glider = Plane(Glider, "A slow and forgiving glider.", v =>
			{
				LockBehind(v, SchoolSave, 1);
				v.gameLock.description = "Complete the first flight lesson to fly the glider.";
			});
			return new FVehicleInfo[] { trainer, racer, glider, Helicopter() };
		}

		static FVehicleInfo Plane(string name, string description, System.Action<FVehicleInfo> set)
		{
			FVehicleInfo plane = Data.New<FVehicleInfo>(v =>
			{
				v.name = name;
				v.description = description;
				v.type = FGameItemType.Vehicle;
				v.vehicleType = FVehicleType.Plane;
				v.vehicleClass = FVehicleClass.Trainer;
				v.mainResource.resourceName = Vehicle;
				v.displayResource.resourceName = Vehicle + Display;
				v.supportedDifficultyModes = new FDifficultyMode[] { FDifficultyMode.Beginner, FDifficultyMode.Medium, FDifficultyMode.Advanced, FDifficultyMode.Pro };
			});
			set(plane);
			return plane;
		}

		/// <summary>
		/// A plane level whose game mode is the prefab GameModesRoot/resource. It takes the class of
		/// the catalogue's vehicles: a class (not All) lists only the vehicles of the level's types.
		/// </summary>
		static FGameModeLevelInfo NewLevel(string name, string resource)
		{
			return Data.New<FGameModeLevelInfo>(l =>
			{
				l.name = name;
				l.mainResource.resourceName = resource;
				l.vehicleType = new FVehicleType[] { FVehicleType.Plane };
				l.vehicleClasses = new FVehicleClass[] { FVehicleClass.Trainer };
			});
		}

		const FGameItemMultiplayerType Offline = FGameItemMultiplayerType.OfflineOnly;
		const FGameItemMultiplayerType Online = FGameItemMultiplayerType.OnlineOnly;

		/// <summary>
		/// A game mode listed for single player (OfflineOnly), multiplayer (OnlineOnly) or both. The
		/// levels of a mode listed for multiplayer start at Play like free flight's, the pause menu
		/// finding the match (an OnlineOnly level would find it on Play instead of starting).
		/// </summary>
		static FGameModeInfo Mode(string name, string description, FGameItemMultiplayerType multiplayer, params FGameModeLevelInfo[] levels)
		{
			foreach (FGameModeLevelInfo l in levels)
			{
				l.multiplayerType = multiplayer == Offline ? Offline : FGameItemMultiplayerType.Both;
				l.availableInMultiplayer = multiplayer != Offline;
			}
			return Data.New<FGameModeInfo>(m =>
			{
				m.name = name;
				m.description = description;
				m.type = FGameItemType.GameMode;
				m.displayResource.resourceName = name + Poster;
				m.multiplayerType = multiplayer;
				m.levels = levels;
			});
		}

		/// <summary>
		/// The item opens once the progress saved under save reaches required (per player), as the
		/// game modes' UnlockProgress writes it.
		/// </summary>
		static T LockBehind<T>(T item, string save, int required) where T : FGameItemBase
		{
			item.gameLock.lockActive = true;
			item.gameLock.type = FGameLockType.Int;
			item.gameLock.lockSaveString = save;
			item.gameLock.requiredInt = required;
			item.gameLock.userRelative = true;
			return item;
		}

		/// <summary>
		/// The photos of a scenario or level on the menu's boards: PhotosRoot/name_1 ... name_count.
		/// </summary>
		public static FResource[] Photos(string name, int count)
		{
			FResource[] photos = new FResource[count];
			for (int i = 0; i < count; i++)
			{
				photos[i] = Data.New<FResource>(r => { r.resourcePath = PhotosRoot; r.resourceName = name + "_" + (i + 1); });
			}
			return photos;
		}

		/// <summary>
		/// The game scenes the data names: each scenario's scene and each level's override scene.
		/// </summary>
		public static List<string> GameScenes()
		{
			List<string> scenes = new List<string>();
			foreach (FScenarioInfo s in Scenarios())
			{
				Add(scenes, s.scenarioScene);
				foreach (FGameModeInfo m in s.gameModes)
				{
					foreach (FGameModeLevelInfo l in m.levels)
					{
						Add(scenes, l.overrideScene);
					}
				}
			}
			return scenes;
		}

		static void Add(List<string> scenes, string scene)
		{
			if (!string.IsNullOrEmpty(scene) && !scenes.Contains(scene))
			{
				scenes.Add(scene);
			}
		}
	}
}
