/*
 * Holds the simulated clock as process-wide static state: the time of day in seconds, calendar
 * fields, sunrise and sunset times and the length of a day, which other classes read. Writing
 * TimeOfDay wraps the value into one day. When the value actually changed, it runs the registered
 * action list and then the onDaytimeUpdate event, so listeners hear only of real changes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class FDaytime  {

	public static float lengthOfDayInMinutes = 24 * 60;

	public static float currentUTCOffset;


	public static void SetLengthOfDayInMinutes(float vl) {
		lengthOfDayInMinutes = vl;
	}

	protected static float m_TimeOfDay = 0f;

	public static float sunriseTime;
	public static float sunsetTime;

	public static int day = 29;
	public static int month = 6;
	public static int year = 1984;
	public static int dayOfYear;

	public static DayOfWeek weekDay;

	public static float lastDayTimeChangeTime;

	public static event Action onDaytimeUpdate; 

	public static List<Action> onDaytimeUpdateActions;

	public static float TimeOfDay {
		get { return m_TimeOfDay; }
		set { 
			// Wraps into one day; for example 90000 becomes 3600. The C# float remainder keeps the
			// sign, so negative input stays negative.
			float newValue = value % (1*24*60*60);

			bool diff = newValue != m_TimeOfDay;

			m_TimeOfDay = newValue;
			// Stamped with Unity time on every write, even when the value is unchanged.
			lastDayTimeChangeTime = UnityEngine.Time.time;
			
			if(diff){
				UpdateActions();
				if(onDaytimeUpdate!=null)
					onDaytimeUpdate();
			}
		}
	}

	public static TimeSpan TimeOfDaySpan {
		get { return TimeSpan.FromSeconds(m_TimeOfDay); }
	}

	public FDaytime() { }

	public static void Reset() {
		m_TimeOfDay = 0;
	}

	public static void SetTimeOfDay(TimeSpan time) {
		TimeOfDay = (float)time.TotalSeconds;
	}

	public static void SetTimeOfDay(int hours, int minutes, int seconds) {
		SetTimeOfDay(new TimeSpan(hours, minutes, seconds));
	}

	// action callbacks
	public static void RegisterAction(Action act){
		if (onDaytimeUpdateActions == null) {
			onDaytimeUpdateActions = new List<Action>();
		}
		// Duplicates are ignored, so an action registered twice still runs once per change.
		if(!onDaytimeUpdateActions.Contains(act)){
			onDaytimeUpdateActions.Add(act);
		}
	}

	public static void DeRegisterAction(Action act){
		if (onDaytimeUpdateActions != null) {
			if (onDaytimeUpdateActions != null) {
				onDaytimeUpdateActions.Remove (act);
			}
		}
	}

	public static void UpdateActions(){
		if (onDaytimeUpdateActions != null) {
			for (int i = 0; i < onDaytimeUpdateActions.Count; i++) {
				if(onDaytimeUpdateActions[i]!=null)
					onDaytimeUpdateActions [i] ();
			}
		}
	}
}
