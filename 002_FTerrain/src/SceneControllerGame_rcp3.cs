using UnityEngine;

/// <summary>
/// Game scene controller of the rcp3 scenarios: holds the scene's general streaming settings, which
/// a game mode with its own settings (FGameMode_rcp.customScenarioSettings) restores when it goes.
/// </summary>
public class SceneControllerGame_rcp3 : SceneControllerGame
{
	public FPlatformDependant_StreamingScenarioSettings generalScenarioSettings;
}
