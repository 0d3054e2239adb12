/*
 * Mirrors a TOD_Sky and TOD_Time day-night setup into its own fields and the static FDaytime. The
 * getters refresh the fields from the sky when it exists and otherwise return the cached values.
 * The setters clamp their input and push it into the sky. Awake finds the components, hooks the
 * day, sunrise and sunset events and sets the static instance. Start registers GameController
 * events, reads the time and date, and schedules UpdateTime. GameModeStart enables that polling,
 * while GameModeEnd and SceneReset disable it.
 */
using UnityEngine;
using System;
#pragma warning disable 1591

/// <summary>
/// Use this to control the  day/night cycle
/// </summary>
public class FTimeOfDay : MonoBehaviour
{
		/// <summary>
		/// Set in Awake, and cleared in OnDestroy only when it still points to this component.
		/// </summary>
		public static FTimeOfDay instance ;
			public TOD_Sky todSky ;
			public TOD_Time todTime ;
			
			public int hour = 15 ;
			public int minutes = 15 ;
			public int month = 6 ;
			public int day = 29 ;
			public int year = 1984 ;

			public double latitude ;
			public double longitude ;
			public DaytimeSpan.WeekDay dayOfWeek ;
			public float lengthOfDayInMinutes ;
			public int dayOfYear ;
			public float sunriseTime ;
			public float sunsetTime ;
			
			/// <summary>
			/// The ratio of base_lengthOfDayInMinutes to the current day length; a 24-minute day
			/// gives 1440 / 24 = 60.
			/// </summary>
			public float dayTimeCycleSpeed = 1 ;

	
			public float maxDyatimeCycleSpeed = 60f ;
			public float base_lengthOfDayInMinutes = 1440f ;
	
			private DateTime dateTime_s ;
			
			private float originalSunset ;
			private float originalSunrise ;
	
	
			public bool getTime_FromTOD = false ;
			public float timeUpdateRate ;
			public bool timeUpdateActive = true ;
///////////////////
/////	SETTINGS /////
///////////////////

	public void Awake() {
			if(todSky == null)  todSky = FindObjectOfType<TOD_Sky>() ;
			if(todTime == null && todSky != null) todTime = todSky.gameObject.GetComponent<TOD_Time>() ;
		
			if(todTime != null ) {
					// Removing before adding leaves exactly one subscription of each handler.
					todTime.OnDay -= DayPass ;
					todTime.OnDay += DayPass ;
					
					todTime.OnSunset -= HandleOnSunset ;
					todTime.OnSunrise -= HandleOnSunrise ;
					
					todTime.OnSunset += HandleOnSunset ;
					todTime.OnSunrise += HandleOnSunrise ;
			}

			instance = this ;
	}

	void HandleOnSunrise ()
	{
			Debug.Log("SUNRISE !!! > " + todSky.Cycle.Hour) ;
	}

	void HandleOnSunset ()
	{
			Debug.Log("SUNSET !!! > " + todSky.Cycle.Hour) ;
	}
	
	public void DayPass() {
			if(todSky != null) {
					
			day = todSky.Cycle.Day ;
			month = todSky.Cycle.Month ;
			year = todSky.Cycle.Year ;
			// DateTime throws for an impossible date, such as day 31 in month 6, so the sky's
			// cycle must hold a valid date.
			dateTime_s = new System.DateTime(year , month , day ) ;
			FDaytime.weekDay = dateTime_s.DayOfWeek ;
			
			// The cast goes by integer value, so WeekDay has to follow DayOfWeek's numbering,
			// where Sunday is 0.
			dayOfWeek = (DaytimeSpan.WeekDay)dateTime_s.DayOfWeek ;
			dayOfYear = dateTime_s.DayOfYear;
					
					
					if(todTime != null ) {
							// Sun times are kept only while todTime exists; for example, a sunrise
							// of 6.5 with UTC 1 gives 390 + 60 = 450.
							sunriseTime = todSky.SunriseTime * 60 + (todSky.World.UTC * 60) ;
							sunsetTime = todSky.SunsetTime * 60 + (todSky.World.UTC * 60) ;
					}					
						
			SyncFDaytime() ;
			}
	}
	
	public void GetDateFromTODSky() {
			if(todSky != null) {
					
			day = todSky.Cycle.Day ;
			month = todSky.Cycle.Month ;
			year = todSky.Cycle.Year ;
			FDaytime.day = day ;
			FDaytime.month = month ;
			FDaytime.year = year ;
			
			dateTime_s = new System.DateTime(year , month , day ) ;
			dayOfWeek = (DaytimeSpan.WeekDay)dateTime_s.DayOfWeek ;
			dayOfYear = dateTime_s.DayOfYear;
					
					if(todTime != null ) {
					// The sun times before the UTC shift are kept separately from the shifted
					// ones.
					originalSunrise = todSky.SunriseTime* 60 ;
					originalSunset = todSky.SunsetTime* 60 ;
					// Here the UTC offset, also times 60, is added, as DayPass also does;
					// e.g. sunrise 6 with UTC 2 gives 480.
					sunriseTime = originalSunrise + (todSky.World.UTC * 60)  ;
					sunsetTime = originalSunset + (todSky.World.UTC * 60) ;
					}
					
					SyncFDaytime() ;
			}
	}
	
	public void SyncFDaytime() {
			FDaytime.day =day ;
			FDaytime.month = month ;
			FDaytime.year = year ;

			// Sunrise and sunset reach FDaytime only when a sky exists; the date fields are copied
			// regardless.
			if(todSky != null ) {
					FDaytime.sunriseTime = sunriseTime;
					FDaytime.sunsetTime = sunsetTime;
			}
			FDaytime.dayOfYear = dayOfYear ;
			FDaytime.weekDay = (DayOfWeek)dayOfWeek ;
	}

	public void SetDate(int in_day , int in_month , int in_year = 1984) {
			day = in_day ;
			month = in_month ;
			// This checks in_year, so passing -1 keeps the current year.
			if(in_year != -1) year = in_year ;
			if(todSky != null ) {
			todSky.Cycle.Day = day ;
			todSky.Cycle.Month = month ;
			todSky.Cycle.Year = year ;
			}
			FDaytime.day = day ;
			FDaytime.month = month ;
			FDaytime.year = year ;
			// DayPass then recomputes the weekday, the day of the year and the sun times from the
			// new date.
			DayPass() ;
	}

	public void SetUTCOffset( float utcOfs) {
			if(todSky != null ) {
					// The stored sun times are not updated here; the next DayPass or
					// GetDateFromTODSky picks up the new offset.
					todSky.World.UTC = utcOfs ;
			}
	}
			
	
///////////////////
/////	GETTERS /////
	
	public int GetHour() {
			if(todSky != null ) {
					hour = Mathf.FloorToInt(todSky.Cycle.Hour) ;
			}
				
			return hour ;
	}
	public int  GetMinutes() {
			if(todSky != null ) {
					// This keeps the fractional part of the hour; 14.75 gives (14.75 - 14) * 60 =
					// 45 minutes.
					minutes = Mathf.FloorToInt((todSky.Cycle.Hour- Mathf.FloorToInt(todSky.Cycle.Hour)) * 60f) ;
			}
			
			return minutes ;
	}
	public int GetMonth() {
			if(todSky != null ) {
					month = todSky.Cycle.Month ;
			}
			return month ;
	}
	
	public int GetDay() {
			if(todSky != null ) {
					day = todSky.Cycle.Day ;
			}
			return day ;
	}
	
	public int GetYear() {
			if(todSky != null ) {
					year = todSky.Cycle.Year ;
			}
			return year ;
	}
	
	
	public double GetLongitude() {
			if(todSky != null ) {
					 longitude = todSky.World.Longitude ;
			}
			return longitude ;
			}	
	
	public double GetLatitude() {
			if(todSky != null ) {
					 latitude = todSky.World.Latitude ;
			}
			return latitude ;
	}
	
	public float GetLengthOfDayInMinutes() {
			if(todTime != null ) {
					 lengthOfDayInMinutes = todTime.DayLengthInMinutes ;
			}
			return lengthOfDayInMinutes ;
	}
	
	public float GetDayTimeCycleSpeed() {
		if(todTime != null ) {
					 lengthOfDayInMinutes = todTime.DayLengthInMinutes ;
		}
		// If the day length is 0, this float division yields infinity.
		dayTimeCycleSpeed = base_lengthOfDayInMinutes / lengthOfDayInMinutes ;
		return dayTimeCycleSpeed ;
	}
	


///////////////////
/////	SETTERS /////
///////////////////
	public void SetHour(int h) {
			hour = Mathf.Clamp(h , 0, 23) ;
			// The minutes are refreshed first so that changing the hour keeps them. Example: h 25
			// clamps to 23, and with 30 minutes the sky hour becomes 23.5.
			GetMinutes() ;
			float fMinutes = (float)minutes / 60f ;
			float finalHVal = hour + fMinutes ; 
			if(todSky != null ) {
				todSky.Cycle.Hour = finalHVal ;
			}
			print("SetHour  in " + h + " out " + finalHVal + " fMinutes =" + fMinutes);
	}
	
	public void SetMinutes(int m) {
			minutes = Mathf.Clamp(m , 0, 59) ;
			// The hour is refreshed first so that only the minutes change; without a sky, nothing
			// is written.
			GetHour() ;
			float finalHVal = 0f ;
			if(todSky != null ) {
			float fMinutes = (float)minutes / 60f ;
			finalHVal = hour + fMinutes ; 
			todSky.Cycle.Hour = finalHVal ;
			}
			print("SetMinutes  in " + m + " out " + (todSky != null ? todSky.Cycle.Hour : finalHVal) );
	}
	
	
	public void SetMonth(int m) {
			month =  Mathf.Clamp(m , 1, 12);
			if(todSky != null ) {
				todSky.Cycle.Month = month ;
			}
	}
	
	public void SetDay(int d) {
			// The day is clamped to the length of the current month, using the sky's month and
			// year; d 30 in February 2023 gives 28.
			day = Mathf.FloorToInt(Mathf.Clamp((float)d , 1f, (float)GetDaysOfCurrentMonth()));
			if(todSky != null ) {
				todSky.Cycle.Day = day ;
			}
	}
	
	public void SetYear(int d) {
			year = d ;
			if(todSky != null ) {
				todSky.Cycle.Year = year ;
			}
	}
	
	public void SetLatitude(double d) {
			// Latitude is clamped to ±90 and longitude below to ±180 before being stored.
			if(d > 90) d = 90 ;
			if(d < -90) d = -90 ;
			latitude = d ;
			if(todSky != null ) {
				todSky.World.Latitude = (float)latitude ;
			}
			}	
	public void SetLongitude(double d) {
			if(d > 180) d = 180 ;
			if(d < -180) d = -180 ;
			longitude = d ;
			if(todSky != null ) {
					todSky.World.Longitude = (float)longitude ;
			}
			}
	
	public void SetDayTimeCycleSpeed01(float vl)
	{
		// vl is scaled by the maximum speed with a floor of 1. For example, vl 0.5 and max 60 give
		// speed 30 and a 1440 / 30 = 48-minute day, while vl 0 keeps the full 1440.
		dayTimeCycleSpeed = Mathf.Clamp(vl * maxDyatimeCycleSpeed , 1 , maxDyatimeCycleSpeed) ; 
		lengthOfDayInMinutes = Mathf.Clamp(base_lengthOfDayInMinutes / dayTimeCycleSpeed , 0 , base_lengthOfDayInMinutes) ; 
		if(todTime != null ) {
			todTime.DayLengthInMinutes = lengthOfDayInMinutes ;
		}
	}
///////////////////////////////
/////	INTERNAL SPECIFICS /////
///////////////////////////////

	public int GetDaysOfCurrentMonth() {
			// Month and year are refreshed from the sky first; DaysInMonth throws for a month
			// outside 1 to 12.
			GetMonth() ;
			GetYear() ;
			return DateTime.DaysInMonth(year , month);
	}
///////////////////////////////
/////	MONOBEHAVIOURS    /////
///////////////////////////////

    public void Start()
    {
        // Time polling stays off until a game mode starts.
        timeUpdateActive = false;
        RegisterEvents();

        GetHour();
        GetMinutes();
        GetDateFromTODSky();
        DayPass();

        // The first poll comes after 1 second and then repeats every timeUpdateRate seconds; a
        // rate of 0 or less schedules no polling.
        if (timeUpdateRate > 0) InvokeRepeating("UpdateTime", 1, timeUpdateRate);
    }

    public void OnDestroy()
    {
        DeRegisterEvents();

        if (instance == this)
        {
            instance = null;
        }



        // Unity's implicit bool check treats a destroyed TOD_Time as false.
        if (todTime)
        {
            todTime.OnDay -= DayPass;
            todTime.OnSunset -= HandleOnSunset;
            todTime.OnSunrise -= HandleOnSunrise;
        }

        todSky = null;
        todTime = null;


    }

    public void RegisterEvents()
    {
        GameController.onPreGameModeStart += GameModeStart ;
        GameController.onGameModeEnd += GameModeEnd;
        GameController.onSceneReset += SceneReset;
    }

    public void DeRegisterEvents()
    {
        GameController.onPreGameModeStart -= GameModeStart;
        GameController.onGameModeEnd -= GameModeEnd;
        GameController.onSceneReset -= SceneReset;
    }

    public void SceneReset()
    {
        timeUpdateActive = false;
    }

    [ContextMenu("GameMOdeStart")]
    public void GameModeStart()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning("FTimeOfDay GameModeStart");
        }
		if(todSky != null) {
        	// The span becomes a fractional hour; 7 hours 30 minutes gives 7.5.
        	todSky.Cycle.Hour = FDaytime.TimeOfDaySpan.Hours + FDaytime.TimeOfDaySpan.Minutes / 60f;
		}
		if(todTime != null ) {
             todTime.DayLengthInMinutes = FDaytime.lengthOfDayInMinutes;
		}

        timeUpdateActive = true;
    }

    [ContextMenu("GameMOdeEnd")]
    public void GameModeEnd()
    {
        timeUpdateActive = false;
    }
    [ContextMenu("UpdateTime")]
    public void UpdateTime()
    {
        if (timeUpdateActive)
        {
            // Sky time reaches FDaytime only while polling is active and getTime_FromTOD is set,
            // with the seconds always 0.
            if (getTime_FromTOD && todSky != null )
            {
                hour = Mathf.FloorToInt(todSky.Cycle.Hour);
                minutes = Mathf.FloorToInt((todSky.Cycle.Hour - Mathf.FloorToInt(todSky.Cycle.Hour)) * 60f);
                FDaytime.SetTimeOfDay(hour, minutes, 0);
            }
        }
    
    }

	
}
