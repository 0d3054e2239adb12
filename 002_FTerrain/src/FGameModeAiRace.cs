using UnityEngine;

/// <summary>
/// A race with AI pilots beside the local player. Each of aiPilots names a pilot (an FPlayer with
/// its FVSAi autopilot, kept inactive in the mode), the vehicle it flies and its start position;
/// the pilots are made anew for each round (a reset destroys the AI players with their vehicles),
/// fly the race track (raceTrack, each with its own copy of the track info, which FGameModePlayer
/// keeps under this mode) and take off when the round starts. FGameModePlayer and
/// FScenarioCameraAiController find it in the scene.
/// </summary>
public class FGameModeAiRace : FGameModeSimpleRace
{
	public FGameModePlayer[] aiPilots;

	protected override void SetupAIPlayers()
	{
		for(int i = 0; i < aiPilots.Length; i++)
		{
			FPlayer pilot = Instantiate(aiPilots[i].player);
			pilot.gameObject.SetActive(true);
			// The autopilot drives its own copies of the input channels.
			pilot.inputs = MainController.inputController.GetAllInputsCopy(false);

			FGameModePlayer gmPl = new FGameModePlayer();
			gmPl.player = pilot;
			gmPl.vehicleName = aiPilots[i].vehicleName;
			gmPl.startPositionName = aiPilots[i].startPositionName;
			AddPlayer(gmPl);
		}
	}

	/// <summary>
	/// At the start the AI pilots turn their motors on and their autopilots take over, flying with
	/// the beginner's stabilization (as the race TV's AI does, FScenarioCameraAiController).
	/// </summary>
	public override void PublicStart()
	{
		base.PublicStart();
		for(int i = 0; i < players.Count; i++)
		{
			if(players[i].player.isAi && players[i].vehicle != null)
			{
				players[i].vehicle.stabilizer.SetDifficultyMode(FDifficultyMode.Beginner);
				players[i].vehicle.ToggleVehicleOn(true);
				players[i].ToggleAI(true);
			}
		}
	}
}
