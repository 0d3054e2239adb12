// Stand-in for the Oculus Utilities' OVRManager: no headset is ever present, so the HMD events are never raised.
using System;
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    static OVRDisplay displayValue;
    static OVRTracker trackerValue;

    public static OVRManager instance { get; private set; }

    public static OVRDisplay display
    {
        get { return displayValue ?? (displayValue = new OVRDisplay()); }
    }

    public static OVRTracker tracker
    {
        get { return trackerValue ?? (trackerValue = new OVRTracker()); }
    }

    public static event Action HMDAcquired;
    public static event Action HMDLost;
    public static event Action HSWDismissed;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
