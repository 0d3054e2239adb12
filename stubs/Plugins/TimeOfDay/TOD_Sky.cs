// Stand-in for the Time of Day asset's TOD_Sky: keeps the sky state the game sets (date, hour, place); computes sunrise and sunset from them and points the sun light (a Light under the sky) from the sun's place; draws nothing.
using System;
using UnityEngine;

[Serializable]
public class TOD_CycleParameters
{
    public float Hour = 12f;
    public int Day = 1;
    public int Month = 3;
    public int Year = 2000;
}

[Serializable]
public class TOD_WorldParameters
{
    public float Latitude;
    public float Longitude;
    public float UTC;
}

public class TOD_Sky : MonoBehaviour
{
    public TOD_CycleParameters Cycle = new TOD_CycleParameters();
    public TOD_WorldParameters World = new TOD_WorldParameters();

    // Hours in local solar time (solar noon at 12), from the latitude and the day of the year.
    public float SunriseTime
    {
        get { return 12f - HalfDayLength(); }
    }

    public float SunsetTime
    {
        get { return 12f + HalfDayLength(); }
    }

    // The sun light shines from the sun's place in the sky (x east, y up, z north) for the hour.
    void LateUpdate()
    {
        Light sun = GetComponentInChildren<Light>();
        if (sun == null)
        {
            return;
        }
        double declination = Declination();
        double latitude = Latitude();
        double hourAngle = (Cycle.Hour - 12.0) * 15.0 * Math.PI / 180.0;
        Vector3 toSun = new Vector3(
            (float)(-Math.Cos(declination) * Math.Sin(hourAngle)),
            (float)(Math.Sin(latitude) * Math.Sin(declination) + Math.Cos(latitude) * Math.Cos(declination) * Math.Cos(hourAngle)),
            (float)(Math.Cos(latitude) * Math.Sin(declination) - Math.Sin(latitude) * Math.Cos(declination) * Math.Cos(hourAngle)));
        sun.transform.rotation = Quaternion.LookRotation(-toSun, Mathf.Abs(toSun.y) > 0.999f ? Vector3.forward : Vector3.up);
    }

    double Declination()
    {
        int year = Mathf.Clamp(Cycle.Year, 1, 9999);
        int month = Mathf.Clamp(Cycle.Month, 1, 12);
        int day = Mathf.Clamp(Cycle.Day, 1, DateTime.DaysInMonth(year, month));
        int dayOfYear = new DateTime(year, month, day).DayOfYear;
        return -23.44 * Math.PI / 180.0 * Math.Cos(2.0 * Math.PI / 365.0 * (dayOfYear + 10));
    }

    double Latitude()
    {
        return Mathf.Clamp(World.Latitude, -90f, 90f) * Math.PI / 180.0;
    }

    float HalfDayLength()
    {
        double declination = Declination();
        double latitude = Latitude();
        double cosHourAngle = -Math.Tan(latitude) * Math.Tan(declination);
        if (cosHourAngle >= 1.0)
        {
            return 0f;
        }
        if (cosHourAngle <= -1.0)
        {
            return 12f;
        }
        return (float)(Math.Acos(cosHourAngle) * 180.0 / Math.PI / 15.0);
    }
}
