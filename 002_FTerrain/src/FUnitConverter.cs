/*
 * Converts speeds and lengths between metres per second or metres and user units. The scale flag
 * first divides the raw value by scale_factor. Each call overwrites the static result fields, such
 * as kph, mph, knots and tmpMsSpeed, so they only hold the last value computed. Setup selects kph
 * and sets the scale to 1.
 */
using UnityEngine;

/// <summary>
/// Util class to help unit conversion
/// Remark - internally it works with m/s persee
/// </summary>
public static class FUnitConverter
{
    public static GeneralUnitSystem generalUnitSystem;
    public static SpeedUnits unit_system;
    public static MeasureUnits measureUnit;

    /// <summary>
    /// Raw values are divided by this when scaling is requested; it starts at 10 until Setup sets
    /// it to 1.
    /// </summary>
    public static float scale_factor = 10;
    public static float scale_multiplier = 0.1f;

    public static float actual_speed = 0;
    public static float kph = 0;
    public static float mph = 0;
    public static float knots = 0;
    public static float tmpMsSpeed;

    public static void Setup()
    {
        unit_system = SpeedUnits.kph;
        scale_factor = 1;
    }

	/// <summary>
	/// Convert to current Speed unit
	/// </summary>
    public static float ConvertSpeed(float sp)
    {
        // Only kph, mph and knots are handled here; any other unit_system value yields 0.
        switch (unit_system)
        {
            case SpeedUnits.kph:
                return ConvertSpeedToKPH(sp);
            case SpeedUnits.mph:
                return ConvertSpeedToMPH(sp);
            case SpeedUnits.knots:
                return ConvertSpeedToKNOTS(sp);
        }
        return 0;
    }
	/// <summary>
	/// Convert once to m/s
	/// </summary>
	public static float ConvertFromUnitToSpeed(float sp , SpeedUnits unit)
    {
        // Scaling always applies here. With scale_factor 10, an input of 36 kph becomes 3.6 and
        // then 1 m/s.
        sp = sp / scale_factor;
        switch (unit)
        {

            case SpeedUnits.ms: return sp;
            case SpeedUnits.kph: return ConvertKphToMs(sp);
            case SpeedUnits.mph: return ConvertMphToMs(sp);
            case SpeedUnits.knots: return ConvertKnotsToMs(sp);
        }
        return 0;
    }
	
	public static string GetMeasureTextExtention(MeasureUnits mu){
			string ret = string.Empty ;
			switch(mu)
			{
					case MeasureUnits.Meter : ret = "M"; break;
					case MeasureUnits.Feet : ret = "Ft"; break;
			}
			return ret ;
	}
	
	public static float ConvertMeasureToUser(float h , bool scale = false) {
			return GeneralMeasureConvert(h , MeasureUnits.Meter , MainController.wantedMeasureUnit , scale);
	}
	
	public static float GeneralMeasureConvert(float h, MeasureUnits unit , MeasureUnits toUnit, bool scale) {
			if(scale)
			h = h / scale_factor;
			// The value is converted to metres first and then to the target. Example: 10 feet
			// becomes 3.048 m, which returns 3.048 for Meter and 10 for Feet.
			switch (unit)
        	{
           	 case MeasureUnits.Meter: tmpMsSpeed = h ;   break;
            case MeasureUnits.Feet: tmpMsSpeed = h * 0.3048f ;    break;
        	}
			switch (toUnit)
        {
            case MeasureUnits.Meter : return tmpMsSpeed;
            case MeasureUnits.Feet: return ConvertMtToFeet(tmpMsSpeed);
        }
        return 0;
	}
	
	public static float ConvertMtToFeet(float h) {
			return h/0.3048f;
	}


    public static float ConvertSpeedToUser(float sp)
    {
        // Speeds shown to the user are always divided by scale_factor before conversion.
        return GeneralSpeedConvert(sp, SpeedUnits.ms, MainController.wantedSpeedUnit, true);
    }

    public static float GeneralSpeedConvert(float sp, SpeedUnits unit, SpeedUnits toUnit, bool scale)
    {
		if(scale)
        sp = sp / scale_factor;

        switch (unit)
        {
            case SpeedUnits.ms: tmpMsSpeed = sp; break;
            case SpeedUnits.kph: tmpMsSpeed = ConvertKphToMs(sp); break;
            case SpeedUnits.mph: tmpMsSpeed = ConvertMphToMs(sp); break;
            case SpeedUnits.knots: tmpMsSpeed = ConvertKnotsToMs(sp); break;
        }

        switch (toUnit)
        {
            case SpeedUnits.ms: return tmpMsSpeed;
            case SpeedUnits.kph: return ConvertSpeedToKPH(tmpMsSpeed);
            case SpeedUnits.mph: return ConvertSpeedToMPH(tmpMsSpeed);
            case SpeedUnits.knots: return ConvertSpeedToKNOTS(tmpMsSpeed);
        }
        return 0;
    }

    public static float GeneralSpeedConvertFromMs(float sp, SpeedUnits unit)
    {
        switch (unit)
        {
            case SpeedUnits.ms: return sp;
            case SpeedUnits.kph: return ConvertSpeedToKPH(sp);
            case SpeedUnits.mph: return ConvertSpeedToMPH(sp);
            case SpeedUnits.knots: return ConvertSpeedToKNOTS(sp);
        }
        return 0;
    }

    public static float GeneralSpeedConvertToMs(float sp, SpeedUnits unit)
    {
        switch (unit)
        {
            case SpeedUnits.ms: return sp;
            case SpeedUnits.kph: return ConvertKphToMs(sp);
            case SpeedUnits.mph: return ConvertMphToMs(sp);
            case SpeedUnits.knots: return ConvertKnotsToMs(sp);
        }
        return 0;
    }



    public static float ConvertSpeedToKPH(float sp)
    {
        kph = sp * 3.6f;
        return kph;
    }



    public static float ConvertKphToMs(float sp)
    {
        return sp / 3.6f;
    }

    public static float ConvertSpeedToMPH(float sp)
    {
        // Multiplying by 3600 gives a distance per hour, 0.62 converts kilometres to miles and
        // dividing by 1000 converts metres to kilometres; 1 m/s gives 2.232.
        mph = sp * 3600 * .62f / 1000;
        return mph;
    }

    public static float ConvertMphToMs(float sp)
    {
        return sp * .44704f;
    }

    public static float ConvertSpeedToKNOTS(float sp)
    {

        // Knots go through kph, so this call also overwrites the static kph field.
        knots = ConvertSpeedToKPH(sp) * 0.5399f;
        return knots;
    }

    public static float ConvertKnotsToMs(float sp)
    {
        return sp * .5144445f;
    }

    public static float KW2NM(float kw)
    {
        return kw * 1000 * 1;
    }

    /// <summary>
    /// Get a formatted time value base
    /// </summary>
    public static string GetFormattedTimeFromSeconds(float value, string formatter = null)
    {
        string l_value = string.Empty;

        // Example: 125.5 gives minutes 2, seconds 5 and milliseconds 500.
        int minutes = Mathf.FloorToInt((value / 60));
        int seconds = Mathf.FloorToInt((value - minutes * 60));
        int milliseconds = Mathf.FloorToInt((value - Mathf.FloorToInt(value)) * 1000);

        if (string.IsNullOrEmpty(formatter))
        {
            // The indices place minutes, then seconds, then milliseconds, so 125.5 prints as
            // 02:05:500, since D2 only sets a minimum width.
            formatter = "{2:D2}:{1:D2}:{0:D2}";
        }

        l_value = string.Format(formatter, milliseconds, seconds, minutes);

        return l_value;
    }
}
