using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A game mode of a scenario in the game data catalogue (FScenarioInfo.gameModes,
/// FGameData.actualGameMode) with its levels. A mode listing SubGameModeInfo entries lets the menu
/// pick the levels of another mode (marked isSubGameMode, which menu lists leave out).
/// </summary>
[Serializable]
public class FGameModeInfo : FGameItemBase
{
	public FGameModeLevelInfo[] levels;

	public bool isSubGameMode;
	public SubGameModeInfo[] SubGameModeInfo;

	/// <summary>
	/// Leaderboards shown with the mode in the menu.
	/// </summary>
	public FGameModeStat[] scoreboards;

	/// <summary>
	/// Levels are set up from the same root path as their mode (the scenario's gameModeRootPath) and
	/// numbered by their index.
	/// </summary>
	public override void Setup(string rt)
	{
		base.Setup(rt);

		if(levels != null)
		{
			for(int i = 0; i < levels.Length; i++)
			{
				if(levels[i] != null)
				{
					levels[i].id = i;
					levels[i].Setup(rt);
				}
			}
		}
	}

	/// <summary>
	/// The levels of the current play mode (MainController.multiplayerMode).
	/// </summary>
	public List<FGameModeLevelInfo> GetLevels()
	{
		return GetLevels(MainController.multiplayerMode);
	}

	/// <summary>
	/// Enabled levels in their order; with multiplayerOnly only those available in multiplayer, as
	/// FGameData.GetGameModeLevels does.
	/// </summary>
	public List<FGameModeLevelInfo> GetLevels(bool multiplayerOnly)
	{
		List<FGameModeLevelInfo> result = new List<FGameModeLevelInfo>();

		if(levels == null)
			return result;

		for(int i = 0; i < levels.Length; i++)
		{
			if(levels[i] == null || levels[i].disabled || result.Contains(levels[i]))
				continue;

			if(multiplayerOnly && !levels[i].availableInMultiplayer)
				continue;

			result.Add(levels[i]);
		}

		return result;
	}

	public FGameModeLevelInfo GetTrack(string nm)
	{
		if(levels != null)
		{
			for(int i = 0; i < levels.Length; i++)
			{
				if(levels[i] != null && levels[i].name == nm)
					return levels[i];
			}
		}
		return null;
	}

	public FGameModeLevelInfo GetTrack(int trackId)
	{
		if(levels != null)
		{
			for(int i = 0; i < levels.Length; i++)
			{
				if(levels[i] != null && levels[i].id == trackId)
					return levels[i];
			}
		}
		return null;
	}
}
