namespace Start
{
	/// <summary>
	/// The planet scenario: the airfield on the planet terrain (FTerrain), flown in the airfield's
	/// free flight.
	/// </summary>
	public static partial class GameCatalogue
	{
		public const string Planet = "Planet";

		static FScenarioInfo PlanetScenario(FGameModeInfo freeFlight)
		{
			return Data.New<FScenarioInfo>(s =>
			{
				s.name = Planet;
				s.description = "The airfield on the round earth, its land streamed around you.";
				s.type = FGameItemType.Scenario;
				s.scenarioScene = GameSceneBuilder.PlanetScene;
				s.displayResource.resourceName = Planet + Poster;
				s.defaulScenarioPhotos = Photos(Planet, 2);
				s.gameModeRootPath = GameModesRoot;
				s.gameModes = new FGameModeInfo[] { freeFlight };
			});
		}
	}
}
