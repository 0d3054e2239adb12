using System;
using UnityEngine;

/// <summary>
/// A level (track) of a game mode in the game data catalogue (FGameModeInfo.levels,
/// FGameData.actualTrack). Its main resource is the game mode prefab FGameModeHandler loads; the
/// vehicle filters, scenario settings, scores and screenshots are for the menus. id is the level's
/// index in its game mode (FGameModeInfo.Setup).
/// </summary>
[Serializable]
public class FGameModeLevelInfo : FGameItemBase
{
	public int id;

	/// <summary>
	/// A scene to load instead of the scenario's scene.
	/// </summary>
	public string overrideScene;

	public FVehicleType[] vehicleType;
	public FVehicleClass[] vehicleClasses;
	/// <summary>
	/// Vehicle names; when not empty they replace the type and class filters.
	/// </summary>
	public string[] customVehicleList;

	public FScenarioSettings scenarioSettings;

	public FGameModeStat[] scores;

	public FResource[] levelScreenshots;

	public void UnloadScreenshots()
	{
		if(levelScreenshots == null)
			return;

		for(int i = 0; i < levelScreenshots.Length; i++)
		{
			if(levelScreenshots[i] != null)
				levelScreenshots[i].Unload();
		}
	}
}
