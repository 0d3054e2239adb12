/*
 * Watches for the local player flying near other players and awards formation achievements, and,
 * in network games, pushes the server's time of day and wind to clients. After the game starts,
 * Update runs CheckFormationFlight every frame. Once a nonzero count of nearby remote vehicles
 * holds unchanged for minFormationtime seconds, FormationStep1Completed completes the achievement
 * for that count. FinalizePreGameModeStart sets up the achievements; when networked, the server
 * sends its scenario by RPC while clients lose the right to change weather and daytime.
 */
using UnityEngine;

public class FGameMode_FreeFlightMultiplayer_rcp3 : FGameMode_rcp {

	public float minFormationDist = 20;
	public float minFormationtime = 15;
	/// <summary>
	/// Indexed by partner count minus one: [0] for one nearby player, [1] for two, [2] for three.
	/// </summary>
	public FAchievementBase[] formationStep1Achievement;

	private bool inFormation;
	/// <summary>
	/// Partner count when the current formation timer started; a different count restarts the
	/// timer.
	/// </summary>
	private int formationCount;
	private float formationStep1_endTime;
	private bool formationStep1Completed_2pl; // user on top of 1 pl
	private bool formationStep1Completed_3pl; // user on top of 2 pl
	private bool formationStep1Completed_4pl; // user on top of 3 pl
	private WeatherController.WindSettings networkWindSettings;

	public override void Update( ) {
		base.Update();
		if (gameStarted) {
			CheckFormationFlight();
		}
	}

	protected override void FinalizePreGameModeStart( ) {
		base.FinalizePreGameModeStart();
		if (formationStep1Achievement != null) {
			for (int i = 0; i < formationStep1Achievement.Length; i++)
				formationStep1Achievement[i].Setup();
		}

		if (FNetwork.Running)
			SyncScenario();
	}

	private void SyncScenario( ) {
		if (FNetwork.IsServer) {
			scenarioSettings.allowWeatherChange = true;
			scenarioSettings.allowDaytimeChange = true;

			// Arguments go in the order time of day, day length and serialized wind, matching
			// indexes 0, 1 and 2 read in RemoteSyncScenario.
			netView.RPC("RemoteSyncScenario", FDaytime.TimeOfDay, FDaytime.lengthOfDayInMinutes, WeatherController._instance.windSettings.ToString() );
		}else {
			scenarioSettings.allowWeatherChange = false;
			scenarioSettings.allowDaytimeChange = false;
		}
	}

	private void RemoteSyncScenario(FNetRPC rpc) {
		float timeofday = 0f;
		rpc.GetArg<float>(0, ref timeofday );
		FDaytime.TimeOfDay = timeofday;
		// 1440 is 24 × 60, the minutes in one day.
		float totalMinutes = 1440f;
		rpc.GetArg<float>(1, ref totalMinutes);
		FDaytime.SetLengthOfDayInMinutes(totalMinutes);

		string windSerialized = null;

		windSerialized = rpc.GetArg<string>(2);
		// A null or empty wind string leaves the current wind unchanged.
		if (!string.IsNullOrEmpty(windSerialized)) {
			WeatherController.SetWind( new WeatherController.WindSettings( windSerialized ) );
		}
	}

	void CheckFormationFlight( ) {
		if (this.players != null) {
			int plCnt = 0;
			float dist = 0f;

			for (int i = 0; i < this.players.Count; i++) {
				if (this.players[i].vehicle != null && !this.players[i].player.isLocal) {
					// Partners are counted only while the local vehicle is more than 10 units
					// above ground, so flying low reads as no formation.
					if (this.localGMPlayer.vehicle.groundHeight > 10f) {
						 dist = (this.players[i].vehicle.this_transform.position - this.localGMPlayer.vehicle.this_transform.position).magnitude;
						if (dist < minFormationDist)
							++plCnt;
					}
				}
			}

			// Example with minFormationtime 15: two partners close at t = 100 sets the end time to
			// 115. If still two after 115, the three-player achievement completes; if the count
			// drops to one, the timer restarts for one partner.
			if (inFormation && plCnt == formationCount) {
				if (Time.time > formationStep1_endTime)
					FormationStep1Completed(formationCount);
			} else if (plCnt > 0) {
				FConsole.LogGameMode("In Formation " + (plCnt + 1) + " players");
				GameController.sceneGUIController.PrintDynamicMessage("In Formation");
				inFormation = true;
				formationStep1_endTime = Time.time + minFormationtime;
				formationCount = plCnt;
			} else if (inFormation) {
				FConsole.LogGameMode("Formation Lost");
				GameController.sceneGUIController.PrintDynamicMessage("Formation lost");
				inFormation = false;
			}
		}
	}

	void FormationStep1Completed(int plCnt) {
		// Each flag limits an achievement to one completion, although this runs every frame while
		// the formation holds; counts above 3 match no case.
		switch (plCnt) {
			case 1:
				if (!formationStep1Completed_2pl) {
					formationStep1Completed_2pl = true;
					formationStep1Achievement[0].Complete();
				}
				break;
			case 2:
				if (!formationStep1Completed_3pl) {
					formationStep1Completed_3pl = true;
					formationStep1Achievement[1].Complete();
				}
				break;
			case 3:
				if (!formationStep1Completed_4pl) {
					formationStep1Completed_4pl = true;
					formationStep1Achievement[2].Complete();
				}
				break;
		}
	}
}
