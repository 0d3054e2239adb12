using System;

/// <summary>
/// One choice of a game mode that groups sub game modes (FGameModeInfo.SubGameModeInfo): the
/// button text, and the name of the game mode whose levels it offers.
/// </summary>
[Serializable]
public class SubGameModeInfo
{
	public string gameModeToLoad;
	public string selectionName;
}
