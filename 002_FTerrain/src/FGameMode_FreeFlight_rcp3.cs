/*
 * Shows a time-of-day tip on each of the first two free-flight starts, counting the shows in the
 * "FF_timeTip" preference so later starts skip it.
 */
using UnityEngine;

public class FGameMode_FreeFlight_rcp3 : FGameMode_rcp {

	#region AI & Multiplayer

	public override void PublicStart( ) {
		base.PublicStart();

		int freeFl_timetipCount = 0;

		if (FPlayerPrefs.HasKey("FF_timeTip", true))
			freeFl_timetipCount = FPlayerPrefs.GetInt("FF_timeTip", true);

		if (freeFl_timetipCount < 2) {
			MainController.persistantGUI.ShowAcceptWindow(null, "Time of Day", "By default in free flight your device time is used to set for the scenario time. You can change time and behaviour from the settings panel", true );
			freeFl_timetipCount++;
			FPlayerPrefs.SetInt("FF_timeTip", freeFl_timetipCount, true);
		}
	}

	#endregion
}
