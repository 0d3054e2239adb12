using System;

/// <summary>
/// A game mode's setting for one vehicle home of the scene (FGameMode.vehicleHomeSpawnSettings),
/// applied in FGameMode.MainSetup: whether the mode lets players use it.
/// </summary>
[Serializable]
public class FVehicleHomeSpawnInfo
{
	public string homeName;
	public bool gameModeAvailable = true;

	public void Apply()
	{
		if(GameController.vehicleHomesController == null)
			return;

		FVehicleHome home = GameController.vehicleHomesController.GetVehicleHome(homeName);
		if(home != null)
			home.gameModeAvailable = gameModeAvailable;
	}
}
