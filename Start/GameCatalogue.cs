using System.Collections.Generic;

namespace Start
{
	/// <summary>
	/// FGameData's entries as the game's data prefab holds them: the scenarios with their game modes
	/// and levels, and the vehicles. Resource names are the prefabs Prefabs registers.
	/// </summary>
	public static class GameCatalogue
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
		public const string Vehicle = "Trainer";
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
			FScenarioInfo airfield = Data.New<FScenarioInfo>(s =>
			{
				s.name = Scenario;
				s.description = "A grass strip between fields and woods.";
				s.type = FGameItemType.Scenario;
				s.scenarioScene = Scenario;
				s.displayResource.resourceName = Scenario + Poster;
				s.defaulScenarioPhotos = Photos(Scenario, 2);
				s.gameModeRootPath = GameModesRoot;
				s.gameModes = new FGameModeInfo[] { freeFlight };
			});
			return new FScenarioInfo[] { airfield };
		}

		public static FVehicleInfo[] Vehicles()
		{
			FVehicleInfo trainer = Data.New<FVehicleInfo>(v =>
			{
				v.name = Vehicle;
				v.description = "High wing electric trainer.";
				v.type = FGameItemType.Vehicle;
				v.vehicleType = FVehicleType.Plane;
				v.vehicleClass = FVehicleClass.Trainer;
				v.mainResource.resourceName = Vehicle;
				v.displayResource.resourceName = Vehicle + Display;
				v.supportedDifficultyModes = new FDifficultyMode[] { FDifficultyMode.Beginner, FDifficultyMode.Medium, FDifficultyMode.Advanced, FDifficultyMode.Pro };
			});
			return new FVehicleInfo[] { trainer };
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
