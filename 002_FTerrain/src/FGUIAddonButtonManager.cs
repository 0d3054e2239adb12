/*
 * Shows or hides a vehicle add-on's trigger button and aim-mode button on one side of the screen.
 * GameController.onVehicleAddonToggle calls AddonUpdate, which hides both buttons, sets
 * triggerActive and aimModeActive from the add-on, and then calls Toggle. Toggle picks what to
 * show from isLeft and the scene GUI settings canDisplayAddonButtons, addonTriggerOnRight and
 * doubleFireTriggerButton. ToggleButton moves each button it shows under mainHolderPosition.
 */
using System;
using UnityEngine;

[System.Serializable]
public class FGUIAddonHolderPos
{
    public Transform holder;
    public InputId inputId;
}

public class FGUIAddonButtonManager : MonoBehaviour
{
    public FGUIAddonHolderPos[] holderPositions;
    public Transform mainHolderPosition;
    public Transform buttonRoot;
    public FGUIButton addonTriggerButton;
    public FGUIButton aimModeButton;
    public bool isLeft;
    /// <summary>
    /// Keeps the static event from being subscribed or removed twice.
    /// </summary>
    private bool eventsRegistered;
    public bool aimModeActive;
    public bool triggerActive;

    private void RegisterEvents()
    {
        if (eventsRegistered)
            return;

        GameController.onVehicleAddonToggle += AddonUpdate;

        eventsRegistered = true;
    }

    private void DeRegisterEvents()
    {
        if (!eventsRegistered)
            return;

        GameController.onVehicleAddonToggle -= AddonUpdate;

        eventsRegistered = false;
    }

    private void Awake()
    {
        RegisterEvents();
        // Buttons start hidden until the first add-on event sets the flags.
        DisableAllButtons();
    }

    private void OnDestroy()
    {
        DeRegisterEvents();
    }

    public void Toggle(bool st)
    {
        if (addonTriggerButton == null)
        { return; }
        // When the scene cannot show add-on buttons, the whole manager object is deactivated.
        if (GameController.sceneGUIController.canDisplayAddonButtons)
        {
            // The manager on the same side as the trigger shows the trigger button if
            // triggerActive and hides the aim button.
            if (GameController.sceneGUIController.addonTriggerOnRight && !isLeft)
            {
                if (triggerActive)
                {
                    ToggleButton(true, addonTriggerButton.gameObject);
                }
                if (aimModeButton != null)
                {
                    ToggleButton(false, aimModeButton.gameObject);
                }
            }
            else if (isLeft && !GameController.sceneGUIController.addonTriggerOnRight)
            {
                if (triggerActive)
                {
                    ToggleButton(true, addonTriggerButton.gameObject);
                }
                if (aimModeButton != null)
                {
                    ToggleButton(false, aimModeButton.gameObject);
                }
            }
            else if (isLeft && GameController.sceneGUIController.addonTriggerOnRight)
            {
                // The manager on the side opposite the trigger shows the aim button when the
                // add-on supports aim mode and keeps the trigger hidden.
                if (aimModeActive && aimModeButton != null)
                {
                    ToggleButton(true, aimModeButton.gameObject);
                }
                ToggleButton(false, addonTriggerButton.gameObject);
            }
            else if (!isLeft && !GameController.sceneGUIController.addonTriggerOnRight)
            {
                if (aimModeActive && aimModeButton != null)
                {
                    ToggleButton(true, aimModeButton.gameObject);
                }
                // With the trigger on the left, the right manager shows the aim button; if
                // doubleFireTriggerButton is set it also shows the trigger and then hides the aim
                // button again, so only the trigger remains.
                if (!GameController.sceneGUIController.doubleFireTriggerButton)
                {
                    ToggleButton(false, addonTriggerButton.gameObject);
                    if (aimModeActive && aimModeButton != null)
                    {
                        ToggleButton(true, aimModeButton.gameObject);
                    }
                }
                else
                {
                    if (triggerActive)
                    {
                        ToggleButton(true, addonTriggerButton.gameObject);
                    }
                    if (aimModeButton != null)
                        ToggleButton(false, aimModeButton.gameObject);
                }
            }

        }
        else
            gameObject.SetActive(false);
    }

    public void AddonUpdate(FVehicleAddon ad)
    {
        DisableAllButtons();
        if (ad == null)
        {
            aimModeActive = false;
            triggerActive = false;
            Toggle(false);
            if (Debug.isDebugBuild)
            {
                Debug.Log("FGUIAddonButtonManager AddonUpdate addon is null !!! Disabling buttons");
            }
        }
        else
        {
            // Aim mode is offered unless the add-on's aim camera infos are marked disabled; any
            // non-null add-on enables the trigger.
            aimModeActive = (ad.aimModeCameraInfos.disabled != true);
            triggerActive = true;
            Toggle(true);
            if (Debug.isDebugBuild)
            {
                Debug.Log("FGUIAddonButtonManager AddonUpdate addon is good, enabling buttons !!!");
            }
        }
    }

    public void ToggleButton(bool st, GameObject bt)
    {
        bt.SetActive(st);
        if (st && mainHolderPosition != null)
        {
            // The world position is copied before reparenting; Transform.parent keeps world
            // position, so the button ends up at the holder's position.
            bt.transform.position = mainHolderPosition.position;
            bt.transform.parent = mainHolderPosition.transform;
        }
    }

    public void DisableAllButtons()
    {
        if (addonTriggerButton != null)
            ToggleButton(false, addonTriggerButton.gameObject);
        if (aimModeButton != null)
            ToggleButton(false, aimModeButton.gameObject);
    }

    public Vector3 GetHolderPosition(InputId tp)
    {
        return Vector3.zero;
    }
}
