/// <summary>
/// Steps of a game scene's start, kept in GameController.startStatus (an int, raised through
/// GameController.SetStartStatus). Scripts also wait on the plain numbers: 3 (game mode loaded, e.g.
/// VehicleController.GameSceneSetup, FGameMode.DebugStart) and 4 (game mode ready, e.g.
/// FCameraController, FNetworkController).
/// </summary>
public static class FGameStartStatus
{
	public const int NotSetUp = 0;
	public const int VehicleSpawned = 2;
	public const int GameModeLoaded = 3;
	public const int GameModeReady = 4;
}
