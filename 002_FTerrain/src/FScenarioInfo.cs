using System;
using UnityEngine;
#pragma warning disable 1591

/// <summary>
/// Serializable so it can be filled in as data; gameModes must be non-null before Setup or
/// GetGameMode are called.
/// </summary>
[Serializable]
public class FScenarioInfo : FGameItemBase
{
	public string scenarioScene ;
	public string gameModeRootPath ;
    public FGameModeInfo[] gameModes ;
	public FResource[] defaulScenarioPhotos ;
	public void LoadScenarioPhotos() {
	}
	
	#pragma warning restore 1591

	/// <summary>
    /// Used for Start , it gets the path where the scenario is located and the gameModes where the game modes are located at
    /// </summary>
    /// <param name="rt">The root path</param>
    public override void Setup(string rt)
    {
        base.Setup(rt);
            // Every game mode is set up from gameModeRootPath, not from the root passed in here.
            for (int i = 0; i < gameModes.Length; i++)
            {
                gameModes[i].Setup(gameModeRootPath);
            }
    }

	/// <summary>
	///  Get a specific game mode by name
	/// </summary>
	public FGameModeInfo GetGameMode(string nm) {
			for(int i = 0 ; i < gameModes.Length ; i++) {
					if(gameModes[i] != null && gameModes[i].name == nm) {
							return gameModes[i] ;
					}
			}
			// Logs and returns null when nothing matches, so callers must check for null.
			Debug.LogError("FScenarioInfo GetGameMode " + nm + " NOT FOUND !!!   MainController.gamedata " , MainController.gameData) ; 
			return null ;
	}
}
