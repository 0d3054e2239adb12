/*
 * Stores a configured clock time and day length and pushes them into the static FDaytime clock
 * when Apply is called, optionally replacing the configured time with the local system time first.
 */
using UnityEngine;
using System;

[Serializable]
public class FDaytimeInfo {
	public bool active = true;
	public bool usePlayerTime;

	public int hours = 18;
	public int minutes;
	public int seconds;

	public float lengthOfDayInMinutes = 24 * 60;
	public float utc_offset = 1f;

	public FDaytimeInfo(){
		active = true;
		hours = 18;
		minutes = 0;
		seconds = 0;
	}


	/// <summary>
	/// Copies only the enabled flag and clock fields; usePlayerTime, day length and UTC offset keep
	/// their initial values.
	/// </summary>
	public FDaytimeInfo(FDaytimeInfo or){
		active = or.active;
		hours = or.hours;
		minutes = or.minutes;
		seconds = or.seconds;
	}

	public void Apply(){
		if (usePlayerTime) {

			if (MainController.alwaysSunnyMode) {
				hours = 12;
				minutes = 15;
				utc_offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
			} 
			else {
				hours = DateTime.Now.Hour;
				minutes = DateTime.Now.Minute;

				Debug.Log ("FDayTimeInfo  Setting user time : " + hours + " : " + minutes);

				utc_offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours;
			}
		}

		FDaytime.SetTimeOfDay(hours,minutes,seconds);

		FDaytime.SetLengthOfDayInMinutes (lengthOfDayInMinutes);
	}
}
