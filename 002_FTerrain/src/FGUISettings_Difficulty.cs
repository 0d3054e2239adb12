/*
 * Lets the player pick a difficulty preset and shows what that preset means for the current
 * vehicle. ShowPanel calls Setup, which decides which preset buttons appear and packs them in
 * order. Setup then calls DifficultyPreset with the current difficulty. DifficultyPreset
 * highlights the chosen button, reports a real change to MainController and calls UpdateDisp.
 * UpdateDisp shows either the helicopter text panels or the plane mode panel, depending on the
 * vehicle type. Slider handlers are subscribed in Awake and removed in OnDestroy.
 */
using UnityEngine;

public class FGUISettings_Difficulty : FGUIBasePanel {
    public dfSlider controlsSensibilitySlider;

    public dfSlider easyThrottleSlider;

    public dfSlider inertiaStabilizationSlider;

    public dfSlider rotationStabilizationSlider;

    public DGUIDiffDispInfo[] difficultyDisplayInfos;

    public FGUIDifficultySettingDisp stabInfoDisplay;
    public FGUIDifficultySettingDisp inertiaInfoDisplay;
    public FGUIDifficultySettingDisp throttleInfoDisplay;

    public dfControl inputSensArea;
    public dfControl throttleArea;
    public dfControl autoHoverLine;
    public dfControl easyThrottleLine;
    public dfControl stabilizationArea;
    public dfControl inertiaStabilizationLine;
    public dfControl servoStabModeLine;
    public dfControl rotationStabLine;

    public Color defaultDifficultyPresetsButtonsColor;
    public Color selectedDifficultyPresetsButtonsColor;

    public dfButton[] difficultyPresetsButtons;

    public dfPanel heliDifficultyPanel;
    public dfPanel planeDifficultyPanel;

    /// <summary>
    /// Button indices offered in the main menu; with the default list, button 0 is hidden there.
    /// </summary>
    public int[] mainMenuAllowedDifficulties = new int[] { 1, 2, 3 };

    private bool eventsRegistered = false;

    public dfPanel[] planeDifficultyModeDisplays;

    /// <summary>
    /// Registers the events.
    /// </summary>
    private void RegisterEvents() {
        // The flag keeps the four slider handlers from being subscribed twice.
        if (eventsRegistered) {
            return;
        }

        controlsSensibilitySlider.ValueChanged += ControlsSensSlider;

        easyThrottleSlider.ValueChanged += this.EasyThrottleSlider;

        inertiaStabilizationSlider.ValueChanged += this.InertiaStabilizationSlider;

        rotationStabilizationSlider.ValueChanged += this.RotationStabilizationSlider;

        eventsRegistered = true;
    }

    /// <summary>
    /// DeRegisters the events.
    /// </summary>
    private void DeRegisterEvents() {
        if (!eventsRegistered) {
            return;
        }

        controlsSensibilitySlider.ValueChanged -= ControlsSensSlider;

        easyThrottleSlider.ValueChanged -= this.EasyThrottleSlider;

        inertiaStabilizationSlider.ValueChanged -= this.InertiaStabilizationSlider;

        rotationStabilizationSlider.ValueChanged -= this.RotationStabilizationSlider;

        eventsRegistered = false;
    }

    public override void Awake() {
        base.Awake();
        this.RegisterEvents();
    }

    void OnDestroy() {
        DeRegisterEvents();
    }

    #region implemented abstract members of FGUIBasePanel

    public override void ShowPanel() {
        base.ShowPanel();
        Setup();
    }

    #endregion

    public void Setup() {
        // A running ZOrder for the buttons that are shown, so they pack without gaps. With the
        // default main-menu list, buttons 1, 2 and 3 get ZOrder 0, 1 and 2.
        int cnt = 0;

        for(int i = 0; i < difficultyPresetsButtons.Length; i++) {
            // In the main menu, IsDifficultyAllowed is bypassed and mainMenuAllowedDifficulties
            // decides instead. Elsewhere, only the modes MainController allows are shown.
            if(MainController.actualSceneType == FSceneType.MainMenu || MainController.IsDifficultyAllowed((FDifficultyMode)i)) {
                if (MainController.actualSceneType == FSceneType.MainMenu) {
                    bool checkForAllow = false;

                    // This is a plain linear search; a repeated entry only sets the flag again.
                    for (int j = 0; j < mainMenuAllowedDifficulties.Length; j++) {
                        if (mainMenuAllowedDifficulties[j] == i) {
                            checkForAllow = true;
                        }
                    }

                    if (!checkForAllow) {
                        this.difficultyPresetsButtons[i].gameObject.SetActive(false);
                        continue;
                    } else {
                        this.difficultyPresetsButtons[i].gameObject.SetActive(true);

                        this.difficultyPresetsButtons[i].ZOrder = cnt;

                        this.difficultyPresetsButtons[i].IsVisible = true;
                        this.difficultyPresetsButtons[i].IsEnabled = true;

                        cnt++;
                    }
                } else {
                    this.difficultyPresetsButtons[i].gameObject.SetActive(true);

                    this.difficultyPresetsButtons[i].ZOrder = cnt;

                    this.difficultyPresetsButtons[i].IsVisible = true;
                    this.difficultyPresetsButtons[i].IsEnabled = true;

                    cnt++;
                }
            } else {
                this.difficultyPresetsButtons[i].gameObject.SetActive(false);
            }
        }

        // The layout is rebuilt after all visibility and ZOrder changes, so the new order takes
        // effect.
        flowLayout.PerformLayout();

        // This passes the current difficulty, so DifficultyPreset only recolours the buttons and
        // refreshes the info, without raising a mode change.
        DifficultyPreset((int)MainController.actualDifficulty);
    }

    public void DifficultyPreset(float fid) {
        // The UI passes the button index as a float, which is rounded to the nearest integer.
        int id = UnityEngine.Mathf.RoundToInt(fid);

        for (int i = 0; i < this.difficultyPresetsButtons.Length; i++) {
            if (i == id) {
                difficultyPresetsButtons[i].NormalBackgroundColor = selectedDifficultyPresetsButtonsColor;
            } else {
                // Hidden buttons keep whatever colour they had; only visible ones, other than the
                // selected one, are reset to the default.
                if(difficultyPresetsButtons[i].IsVisible) {
                    difficultyPresetsButtons[i].NormalBackgroundColor = defaultDifficultyPresetsButtonsColor;
                }
            }
        }

        FDifficultyMode wdNm = (FDifficultyMode)id;

        // MainController is notified only on a real change, so picking the current preset again
        // triggers nothing.
        if (wdNm != MainController.actualDifficulty) {
            MainController.OnDifficultyModeChange(wdNm, true);
        }

        UpdateDisp(wdNm);
    }

    public void UpdateDisp(FDifficultyMode wdf) {
        // With no vehicle set, or with a type other than Heli or Plane, both panels are left as
        // they were.
        if (FGameData.actualVehicle != null) {
            switch (FGameData.actualVehicle.vehicleType) {
                case FVehicleType.Heli:

                    if (heliDifficultyPanel != null) {
                        heliDifficultyPanel.IsVisible = true;

                        if (planeDifficultyPanel != null) {
                            planeDifficultyPanel.IsVisible = false;
                        }

                        // The first entry whose diff matches is used. Element 0 of each info array
                        // goes to the top label and element 1 to the main label, so each array
                        // needs at least two entries.
                        for (int i = 0; i < difficultyDisplayInfos.Length; i++) {
                            if (difficultyDisplayInfos[i].diff == wdf) {
                                stabInfoDisplay.UpdateDisp(difficultyDisplayInfos[i].rotInfo[0], difficultyDisplayInfos[i].rotInfo[1]);
                                inertiaInfoDisplay.UpdateDisp(difficultyDisplayInfos[i].inertiaInfo[0], difficultyDisplayInfos[i].inertiaInfo[1]);
                                throttleInfoDisplay.UpdateDisp(difficultyDisplayInfos[i].throttleInfo[0], difficultyDisplayInfos[i].throttleInfo[1]);
                                break;
                            }
                        }
                    }

                    break;

                case FVehicleType.Plane:
                    if (planeDifficultyPanel != null) {
                        planeDifficultyPanel.IsVisible = true;

                        if (heliDifficultyPanel != null) {
                            heliDifficultyPanel.IsVisible = false;
                        }

                        if (this.planeDifficultyModeDisplays != null) {
                            for (int i = 0; i < this.planeDifficultyModeDisplays.Length; i++) {
                                // Plane mode panels are indexed by the mode's integer value, so
                                // only the panel at that index is shown and all the others are
                                // hidden.
                                if (i == (int)wdf) {
                                    this.planeDifficultyModeDisplays[i].IsVisible = true;
                                } else {
                                    this.planeDifficultyModeDisplays[i].IsVisible = false;
                                }
                            }
                        }
                    }

                    break;
            }
        }
    }

    private void ControlsSensSlider(dfControl cnt, float vl) {

    }

    private void EasyThrottleSlider(dfControl cnt, float vl) {

    }

    private void InertiaStabilizationSlider(dfControl cnt, float vl) {

    }

    private void RotationStabilizationSlider(dfControl cnt, float vl) {

    }
}
