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
		public const string Rodeo = "Coin Rodeo";
		public const string RodeoLevel = "Rodeo";
		public const string RodeoPrefab = "Rodeo";
		public const string CoinRace = "Coin Race";
		public const string CoinRacePrefab = "CoinRace";
		public const string Duel = "Death Match";
		public const string DuelLevel = "Duel";
		public const string DuelPrefab = "Duel";

		public const string Vehicle = "Trainer";
		public const string Racer = "Racer";
		public const string Glider = "Glider";
		public const string RacerStoreId = "com.rcplane3.racer";
		public const string RacerPurchaseId = "rcp3_racer";
		/// <summary>Free flight's progress (its saveName), which opens the glider.</summary>
		public const string FreeFlightProgress = "FF";
		public const string Poster = "_poster";
		public const string Display = "_display";

		public static FScenarioInfo[] Scenarios()
		{
			FGameModeLevelInfo level = Data.New<FGameModeLevelInfo>(l =>
			{
				l.name = Level;
				l.description = "Free flight over the airfield.";
				l.vehicleType = new FVehicleType[] { FVehicleType.Plane };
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
			FGameModeLevelInfo circuit = NewLevel(Circuit, CircuitPrefab);
			FGameModeLevelInfo marathon = NewLevel(Marathon, MarathonPrefab);
			LockBehind(circuit, 1);
			LockBehind(marathon, 3);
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
					Mode(GateRun, "Fly through the gate, then land at the hangar.", NewLevel(GateRun, GateRunPrefab)),
					Mode(Race, "Three gates races, each opening the next.", NewLevel(Sprint, SprintPrefab), circuit, marathon),
					Mode(Rodeo, "Each coin scores once before the time is up.", NewLevel(RodeoLevel, RodeoPrefab)),
					Mode(CoinRace, "A lap through the gates; the coin comes back each lap.", NewLevel(CoinRace, CoinRacePrefab)),
					Mode(Duel, "Two kills win, two deaths lose.", NewLevel(DuelLevel, DuelPrefab)),
				};
			});
			return new FScenarioInfo[] { airfield };
		}

		public static FVehicleInfo[] Vehicles()
		{
			FVehicleInfo trainer = Plane(Vehicle, "High wing electric trainer.", v => { });
			// Two more planes (the trainer's build for now): the racer, sold in the store as a bundle,
			// and the glider, opened by free-flight progress.
			FVehicleInfo racer = Plane(Racer, "The aerobatic racer.", v =>
			{
				v.inApp.isBundle = true;
				v.inApp.item.active = true;
				v.inApp.item.fPurchaseId = RacerPurchaseId;
			});
			FVehicleInfo glider = Plane(Glider, "A slow and forgiving glider.", v =>
			{
				v.gameLock.lockActive = true;
				v.gameLock.type = FGameLockType.Int;
				v.gameLock.lockSaveString = FreeFlightProgress;
				v.gameLock.requiredInt = 1;
				v.gameLock.userRelative = true;
				v.gameLock.description = "Complete a free flight to fly the glider.";
			});
			return new FVehicleInfo[] { trainer, racer, glider };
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
		/// A single-player level whose game mode is the prefab GameModesRoot/resource.
		/// </summary>
		static FGameModeLevelInfo NewLevel(string name, string resource)
		{
			return Data.New<FGameModeLevelInfo>(l =>
			{
				l.name = name;
				l.mainResource.resourceName = resource;
				l.vehicleType = new FVehicleType[] { FVehicleType.Plane };
				l.multiplayerType = FGameItemMultiplayerType.Disabled;
			});
		}

		static FGameModeInfo Mode(string name, string description, params FGameModeLevelInfo[] levels)
		{
			return Data.New<FGameModeInfo>(m =>
			{
				m.name = name;
				m.description = description;
				m.type = FGameItemType.GameMode;
				m.displayResource.resourceName = name + Poster;
				m.multiplayerType = FGameItemMultiplayerType.Disabled;
				m.levels = levels;
			});
		}

		/// <summary>
		/// The level opens once the races' progress reaches required (per player).
		/// </summary>
		static void LockBehind(FGameModeLevelInfo level, int required)
		{
			level.gameLock.lockActive = true;
			level.gameLock.type = FGameLockType.Int;
			level.gameLock.lockSaveString = RaceSave;
			level.gameLock.requiredInt = required;
			level.gameLock.userRelative = true;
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
