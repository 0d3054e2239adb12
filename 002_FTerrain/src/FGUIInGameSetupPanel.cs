/*
 * Drives an in-game setup panel with a top bar of three selector buttons and a set of sub-panel
 * groups, of which at most one is shown at a time. Configure stores a config that hides buttons,
 * marks the matching groups disabled, relays out the bar and passes the config on to the vehicle
 * panel. ShowPanel opens the panel only after a config that does not disable it has arrived.
 * Toggle slides the panel in or out through two tweens, and ShowSetupSubPanel picks a group while
 * stepping past disabled ones.
 */
using UnityEngine;


public class FGUIInGameSetupPanel : FGUIBasePanel
{
    private FGUIIngameSetupPanel_config actualConfig;    
    public bool disabled;

    private bool slideStatus;
    public dfTweenComponentBase slideInTween;
    public dfTweenComponentBase slideOutTween;

    public FGUIIGSSubPanel[] setupSubPanels;
    public FGUIIGSVehiclePanel vehiclePanel;
    public dfButton vehicleSelectButton;
    public dfButton scenarioSelectButton;
    public dfButton gameModeSelectButton;
    public dfPanelFlowLayout topBarFlowLayout;

    public void Configure(FGUIIngameSetupPanel_config config)
    {
        Debug.Log("IGS configure");
        actualConfig = config;
        if (config.disablePanel)
        {
            gameObject.SetActive(false);
        }

        if (vehicleSelectButton != null)
        {
            vehicleSelectButton.gameObject.SetActive(!config.hideVehicle);
            // Indexes 0, 1 and 2 of setupSubPanels are tied to the vehicle, scenario and game-mode
            // buttons, so when those buttons are set the array needs that order and at least three
            // entries.
            setupSubPanels[0].disabled = config.hideVehicle;
        }

        if (scenarioSelectButton != null)
        {
            scenarioSelectButton.gameObject.SetActive(!config.hideScenario);
            setupSubPanels[1].disabled = config.hideScenario;
        }

        if (gameModeSelectButton != null)
        {
            gameModeSelectButton.gameObject.SetActive(!config.hideGameMode);
            setupSubPanels[2].disabled = config.hideGameMode;
        }

        if (topBarFlowLayout != null) { topBarFlowLayout.PerformLayout(); }

        if(vehiclePanel != null)
        {
            vehiclePanel.Setup(config);
        }
    }

    public override void ShowPanel()
    {
        if (actualConfig != null && !actualConfig.disablePanel)
        {
            base.ShowPanel();
        }

        // Runs even when the panel stayed closed, so the sub-panel groups are reset in either
        // case.
        ShowSetupSubPanel(0);
    }

    public override void HidePanel()
    {
        base.HidePanel();
        if (setupSubPanels != null)
        {
            for (int i = 0; i < setupSubPanels.Length; i++)
            {
                setupSubPanels[i].Hide();
            }
        }
    }
    
    public void Toggle()
    {
        // The parameterless form flips the stored state, while the bool overload sets it outright.
        slideStatus = !slideStatus;
        Toggle(slideStatus);
    }

    public void Toggle(bool st)
    {
        slideStatus = st;
        if (slideStatus)
        {
            slideInTween.Play();
            UpdateSubPanels();
        }
        else
        {
            slideOutTween.Play();
        }
    }

    public void UpdateSubPanels()
    {
    }
    
    public void ShowSetupSubPanel(float idf)
    {
        // Rounded rather than truncated, so 1.6 selects index 2.
        int id = Mathf.RoundToInt(idf);
        
        // The first check reads the array before any wrap, so the requested id must already be in
        // range. After that, up to two disabled groups are skipped with wraparound: with three
        // groups and 0 and 1 disabled, a request for 0 moves to 1 and then to 2. If the third
        // candidate is disabled as well, id becomes -1 and every group is hidden.
        if (setupSubPanels[id].disabled)
        {
            id += 1;            
        }

        if (id > setupSubPanels.Length-1)
        {
            id = 0;
        }

        if (id < 0)
        {
            id = setupSubPanels.Length-1;
        }

        if (setupSubPanels[id].disabled) 
        {
            id += 1;
        }
        if (id > setupSubPanels.Length - 1)
        {
            id = 0;
        }
        if (id < 0)
        {
            id = setupSubPanels.Length - 1;
        }
        if (setupSubPanels[id].disabled)
        {
            id = -1;
        }

        for (int i = 0; i < setupSubPanels.Length; i++)
        {
            if (i == id)
            {
                setupSubPanels[i].Show();
            }
            else
            {
                setupSubPanels[i].Hide();
            }
        }
    }

}
