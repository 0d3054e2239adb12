/*
 * Turns clock hand transforms about their local z axis to show either the system time or the
 * game's daytime, refreshed every timeUpdateFrequency seconds while enabled. Game time is a
 * snapshot of FDaytime.TimeOfDaySpan plus the seconds elapsed since
 * FDaytime.lastDayTimeChangeTime. The snapshot is retaken on enable and on each onDaytimeUpdate
 * event.
 */
using UnityEngine;
using System;

public class FScenarioClock : MonoBehaviour {

    public Transform[] hoursIndicator;
    public Transform[] minutesIndicator;
    public Transform[] secondsIndicator;

    public float timeUpdateFrequency = 10f;

    private TimeSpan lastDaytimeTime;
    public bool useRealTime;
    private bool eventsRegistered;

    public FSound clockSound;
    public FGeneralSoundEmitter emitter;  
    
    
    /// <summary>
    /// eventsRegistered stops repeated enables from subscribing twice. Removing with a new delegate
    /// works because delegates compare by target and method.
    /// </summary>
    void RegisterEvents()
    {
        if (eventsRegistered) return;

        FDaytime.onDaytimeUpdate += new System.Action(ChangeDaytime);
        eventsRegistered = true;
    }

    void DeRegisterEvents()
    {
        if (!eventsRegistered) return;
        FDaytime.onDaytimeUpdate -= new System.Action(ChangeDaytime);
        eventsRegistered = false;
    }

    void Awake() {
		if (emitter == null)
			emitter = GetComponent<FGeneralSoundEmitter>();
	}
    void OnEnable()
    {
        RegisterEvents();
        ChangeDaytime();
        InvokeRepeating("UpdateTime", 0f, timeUpdateFrequency);
    }
    void OnDisable()
    {
        DeRegisterEvents();
        CancelInvoke("UpdateTime");
    }
    void ChangeDaytime()
    {
        lastDaytimeTime = FDaytime.TimeOfDaySpan;
    }

    private int hoursToAdd;
    private int minutesToAdd;
    private int secondsToAdd;

    public float actualHours;
    public float actualMinutes;
    public float actualSeconds;

    Vector3 tmpRot;

    int lastDTDelta;

    public void UpdateTime()
    {
        if (!useRealTime)
        {
            // Integer division splits the elapsed seconds into whole hours, minutes and seconds,
            // so 3725 gives 1, 2 and 5. When the delta is not positive, the previous split is
            // reused.
            lastDTDelta = Mathf.RoundToInt(Time.time - FDaytime.lastDayTimeChangeTime);
            if (lastDTDelta > 0)
            {
                hoursToAdd = Mathf.FloorToInt(lastDTDelta / 3600);
                minutesToAdd = Mathf.FloorToInt(lastDTDelta / 60) - (hoursToAdd * 60);
                secondsToAdd = Mathf.RoundToInt(lastDTDelta) - (hoursToAdd * 3600) - (minutesToAdd * 60);
            }

            // The sums are not wrapped, so 50 minutes plus 15 gives 65. That rotates the hand to
            // 390°, which is the same as 30°.
            actualHours = (float)lastDaytimeTime.Hours + hoursToAdd;
            actualMinutes = (float)lastDaytimeTime.Minutes + minutesToAdd;
            actualSeconds = (float)lastDaytimeTime.Seconds + secondsToAdd;
        }
        else
        {
            actualHours = DateTime.Now.Hour;
            actualMinutes = DateTime.Now.Minute;
            actualSeconds = DateTime.Now.Second;

        }


        int i = 0;

        if (hoursIndicator != null && hoursIndicator.Length > 0)
        {
            // Each hand group copies the first hand's x and y Euler angles and replaces only z. A
            // null first entry returns early and skips every group after it.
            if (hoursIndicator[0] == null) return;
            tmpRot = hoursIndicator[0].localEulerAngles;
            // Hours above 12 drop by 12 once, so 15 becomes 3 and the hand points at 90°.
            if (actualHours > 12) actualHours = actualHours - 12;
            tmpRot.z = ((float)actualHours / 12) * 360;
            for (i = 0; i < hoursIndicator.Length; i++)
            {
                if (hoursIndicator[i] != null)
                    hoursIndicator[i].localEulerAngles = tmpRot;
            }
        }

        if (minutesIndicator != null && minutesIndicator.Length > 0)
        {
            if (minutesIndicator[0] == null) return;
            tmpRot = minutesIndicator[0].localEulerAngles;
            tmpRot.z = ((float)actualMinutes / 60) * 360;
            for (i = 0; i < minutesIndicator.Length; i++)
            {
                if (minutesIndicator[i] != null)
                    minutesIndicator[i].localEulerAngles = tmpRot;
            }

        }

        if (secondsIndicator != null && secondsIndicator.Length > 0)
        {

            if (secondsIndicator[0] == null) return;
            tmpRot = secondsIndicator[0].localEulerAngles;
            tmpRot.z = ((float)actualSeconds / 60) * 360;
            for (i = 0; i < secondsIndicator.Length; i++)
            {
                if (secondsIndicator[i] != null)
                    secondsIndicator[i].localEulerAngles = tmpRot;

                // The tick plays once for each entry in secondsIndicator on every update.
                if (clockSound.clip != null) {
                        emitter.Play(clockSound);
                }
               
            }
        }
      
    }
}
