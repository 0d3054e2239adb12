/*
 * Hides or shows this GameObject's dfControl in answer to persistantGUI.onOtherGUIHide: true hides
 * it and false shows it again. Without a dfControl, the whole GameObject is deactivated or
 * activated instead. Subscriptions are made in Start and removed in OnDestroy.
 */
using UnityEngine;

public class FGUIOtherGUIHandler : MonoBehaviour {

    /// <summary>
    /// Prevents adding or removing the handlers twice.
    /// </summary>
    bool eventsRegistered = false;
    dfControl control;

    void Start()
    {
        control = gameObject.GetComponent<dfControl>();
        RegisterEvents();
    }

    void OnDestroy()
    {
        DeRegisterEvents();
    }


    void RegisterEvents()
    {
        if (eventsRegistered)
            return;
        if (MainController.persistantGUI != null)
            MainController.persistantGUI.onOtherGUIHide += Toggle;
        if (control != null)
            control.IsVisibleChanged += ControlVisibleChanged;
        eventsRegistered = true;
    }
    void DeRegisterEvents()
    {
        if (!eventsRegistered)
            return;
        if (MainController.persistantGUI != null)
            MainController.persistantGUI.onOtherGUIHide -= Toggle;
        if (control != null)
            control.IsVisibleChanged -= ControlVisibleChanged;
        eventsRegistered = false;
    }

    void Toggle(bool st)
    {
        if(control!=null)
        {
            control.IsVisible = !st;
            Debug.LogWarning("FGUIOtherGUIHandler Toggle control != null st = " + st);
        }
        else
        {
            Debug.LogWarning("FGUIOtherGUIHandler Toggle CONTROL == NULL st = " + st);
            gameObject.SetActive(!st);
        }
    }

    /// <summary>
    /// Only logs; a visibility change from any source is reported here.
    /// </summary>
    void ControlVisibleChanged(dfControl cnt, bool st)
    {
        Debug.LogWarning("FGUIOtherGUIHandler " + gameObject.name + " ControlVisibleChanged " + st);
    }
}
