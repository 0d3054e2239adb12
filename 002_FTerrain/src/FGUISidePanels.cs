/*
 * Holds the in-game setup types: the config flags read by the setup panel, a vehicle sub-panel
 * that applies two of those flags, and a named group of general sub-panels that are shown or
 * hidden together. Setup enables or disables the vehicle panel's selector and setup parts from the
 * config and hides any part it disables; enabling a part does not show it.
 */
using UnityEngine;

public class FGUIIGSVehiclePanel : FGUIGeneralSubPanel 
{
    public FGUIGeneralSubPanel vehicleSelect;
    public FGUIGeneralSubPanel vehicleSetup;

    public void Setup(FGUIIngameSetupPanel_config config)
    {
        if (vehicleSelect != null)
        {
            if (config.showVehicleSelector)
            {
                vehicleSelect.disabled = false;
            }
            else
            {
                vehicleSelect.disabled = true;
                vehicleSelect.HideSubPanel();
            }
        }

        if (vehicleSetup != null)
        {
            if (config.showVehicleSetup)
            {
                vehicleSetup.disabled = false;
            }
            else
            {
                vehicleSetup.disabled = true;
                vehicleSetup.HideSubPanel();
            }
        }
    }


}

[System.Serializable]
public class FGUIIngameSetupPanel_config
{
    /// <summary>
    /// When set, Configure deactivates the setup panel's GameObject and ShowPanel no longer opens
    /// it.
    /// </summary>
    public bool disablePanel;

    //top bar
    public bool hideGameMode;
    public bool hideScenario;
    public bool hideVehicle;

    //subs
    public bool showVehicleSelector;
    public bool showVehicleSetup;
    public bool showStartLocation;
    public bool showWindSettings;
    public bool showTimeOfDay;

    public bool showGameModeChange;
    public bool showLeveleChange;
}

[System.Serializable]
public class FGUIIGSSubPanel
{
    public string name;
    public bool disabled;
    public FGUIIGSType type;
    public FGUIGeneralSubPanel[] subPanels;

    /// <summary>
    /// The group's own disabled flag is not checked here; ShowSetupSubPanel skips disabled groups
    /// before calling Show. Both Show and Hide do nothing when the array is null.
    /// </summary>
    public void Show()
    {
        if (subPanels != null)
        {
            for (int i = 0; i < subPanels.Length; i++)
            {
                subPanels[i].ShowSubPanel();
            }
        }
    }
    public void Hide()
    {
        if (subPanels != null)
        {
            for (int i = 0; i < subPanels.Length; i++)
            {
                subPanels[i].HideSubPanel();
            }
        }
    }
}
