/*
 * Shows a named GUI tip whenever an FTrigger fires. Start subscribes to the trigger's onTriggered,
 * using this object's FTrigger if none is assigned, and OnDestroy unsubscribes.
 */
using UnityEngine;

public class FTriggerGUITip : MonoBehaviour
{
    public string guiTipName;

    public FTrigger trigger;

    public float displayTime;

    void Start()
    {
        if (trigger == null)
            trigger = gameObject.GetComponent<FTrigger>();

        if (trigger != null)
        {
            trigger.onTriggered += Triggered;
        }
    }

    void OnDestroy()
    {
        if (trigger != null)
        {
            trigger.onTriggered -= Triggered;
        }
    }

    void Triggered()
    {
        Debug.Log("FTriggerGUITip    TRIGGERED");

        if (!string.IsNullOrEmpty(guiTipName))
        {
            // A displayTime of 0 falls back to 5 seconds, and an empty or missing name shows
            // nothing.
            if (displayTime == 0)
                FGUITipController.TimedToggleTip(guiTipName, 5f);
            else
                FGUITipController.TimedToggleTip(guiTipName, displayTime);
        }
    }
}
