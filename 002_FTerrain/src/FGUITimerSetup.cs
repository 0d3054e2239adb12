/*
 * Serializable timer settings: an enabled flag, a remaining-time display flag and an
 * FGameTimerType.
 */
using UnityEngine;

[System.Serializable]
public class FGUITimerSetup {
    public bool enabled;

    public bool displayRemainingTime;

    public FGameTimerType type;
}
