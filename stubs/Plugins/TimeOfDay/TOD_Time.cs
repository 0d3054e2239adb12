// Stand-in for the Time of Day asset's TOD_Time: advances the TOD_Sky's hour on the same object over Time.deltaTime by DayLengthInMinutes, and raises the day, sunrise and sunset events.
using System;
using UnityEngine;

public class TOD_Time : MonoBehaviour
{
    public float DayLengthInMinutes = 30f;

    public event Action OnDay;
    public event Action OnSunrise;
    public event Action OnSunset;

    TOD_Sky sky;

    void Awake()
    {
        sky = GetComponent<TOD_Sky>();
    }

    void Update()
    {
        if (sky == null || DayLengthInMinutes <= 0f)
        {
            return;
        }
        float hours = Time.deltaTime * 24f / (DayLengthInMinutes * 60f);
        while (hours > 0f)
        {
            float from = sky.Cycle.Hour;
            if (from + hours < 24f)
            {
                sky.Cycle.Hour = from + hours;
                RaiseSunEvents(from, from + hours);
                return;
            }
            hours -= 24f - from;
            RaiseSunEvents(from, 24f);
            sky.Cycle.Hour = 0f;
            NextDay();
        }
    }

    void RaiseSunEvents(float from, float to)
    {
        // No event in a polar day or night, where the sun does not rise or set.
        float sunrise = sky.SunriseTime, sunset = sky.SunsetTime;
        if (sunrise <= 0f || sunset >= 24f || sunrise >= sunset)
        {
            return;
        }
        if (from < sunrise && sunrise <= to && OnSunrise != null)
        {
            OnSunrise();
        }
        if (from < sunset && sunset <= to && OnSunset != null)
        {
            OnSunset();
        }
    }

    void NextDay()
    {
        int year = Mathf.Clamp(sky.Cycle.Year, 1, 9998);
        int month = Mathf.Clamp(sky.Cycle.Month, 1, 12);
        int day = Mathf.Clamp(sky.Cycle.Day, 1, DateTime.DaysInMonth(year, month));
        DateTime next = new DateTime(year, month, day).AddDays(1);
        sky.Cycle.Year = next.Year;
        sky.Cycle.Month = next.Month;
        sky.Cycle.Day = next.Day;
        if (OnDay != null)
        {
            OnDay();
        }
    }
}
