/*
 * Drives three mobile settings dropdowns: device quality profile, GUI aspect setting and
 * resolution multiplier. ShowPanel widens the rows, loads values from the Android device setup and
 * subscribes the handlers, and HidePanel unsubscribes them. Quality and GUI picks are held in
 * temporary fields until an accept window returns. Confirming applies the pick and reloads the
 * scene when the setter reports success, and cancelling reloads the dropdown values. Resolution
 * changes apply at once.
 */
using UnityEngine;

public class FGUIQualitySettings_mobile : FGUITabbedPanel {

    public dfDropdown qualitySettingDropDown;
    public dfDropdown guiSettingsDropDown;
    public dfDropdown resolutionMultiplierDropDown;
    public dfControl[] settingsLines;
    public float settingLineWidth;
    public FDeviceSetup_android deviceSetupInstance;
    /// <summary>
    /// Built from the device list's names in UpdateValues, in the same order as devices, so an
    /// index means the same in both.
    /// </summary>
    string[] qualitySettingsNames;
    int selectedQuality;
    public string[] aspectRatioSettingsNames;
    int selectedGUISetting;
    /// <summary>
    /// These two hold a pick until the accept window's callback commits it or throws it away.
    /// </summary>
    int tmpQualitySelected;
    int tmpGUISelected;
    int selectedResolution;

    public override void ShowPanel() {
        // The "as" cast yields null when the setup is not the Android subtype, and UpdateValues
        // and the callbacks then skip every device call.
        deviceSetupInstance = FDeviceSetup.instance as FDeviceSetup_android;

        settingLineWidth = dfControl.Width;

        if (settingsLines != null) {
            for (int i = 0; i < settingsLines.Length; i++) {
                // Every line in settingsLines takes the width of the panel's own control.
                settingsLines[i].Width = settingLineWidth;
            }
        }

        UpdateValues();
        // RegisterCEvents has no guard, so each ShowPanel needs a matching HidePanel, or the
        // handlers are added twice.
        RegisterCEvents();

        base.ShowPanel();
    }

    public void UpdateValues() {
        if (deviceSetupInstance != null) {
            qualitySettingsNames = new string[deviceSetupInstance.devices.Length];

            for (int i = 0; i < deviceSetupInstance.devices.Length; i++) {
                qualitySettingsNames[i] = deviceSetupInstance.devices[i].name;

                // When no device name matches the current device, selectedQuality keeps its
                // previous value, which is 0 on first use.
                if (qualitySettingsNames[i] == MainController.actualDeviceInfo.name) {
                    selectedQuality = i;
                }
            }

            this.qualitySettingDropDown.Items = qualitySettingsNames;
            this.qualitySettingDropDown.SelectedIndex = selectedQuality;

            this.guiSettingsDropDown.Items = this.aspectRatioSettingsNames;
            selectedGUISetting = MainController.actualDeviceInfo.aspectRatioId;

            // The resolution index is taken from the device setup, so reopening the panel shows
            // the multiplier actually in use.
            this.selectedResolution = deviceSetupInstance.currentResolutionMultiplierId;
            this.resolutionMultiplierDropDown.SelectedIndex = this.selectedResolution;
        }
    }

    public override void HidePanel() {
        DeRegisterCEvents();

        base.HidePanel();
    }

    private void RegisterCEvents() {
        this.qualitySettingDropDown.SelectedIndexChanged += this.HandleSelectedIndexChangedQualitySettings;
        this.guiSettingsDropDown.SelectedIndexChanged += this.HandleSelectedIndexChangedGUISettings;
        this.resolutionMultiplierDropDown.SelectedIndexChanged += this.HandleSelectedIndexChangedResolutionMultiplier;
    }

    private void DeRegisterCEvents() {
        this.qualitySettingDropDown.SelectedIndexChanged -= this.HandleSelectedIndexChangedQualitySettings;
        this.guiSettingsDropDown.SelectedIndexChanged -= this.HandleSelectedIndexChangedGUISettings;
        this.resolutionMultiplierDropDown.SelectedIndexChanged -= this.HandleSelectedIndexChangedResolutionMultiplier;
    }

    private void HandleSelectedIndexChangedGUISettings(dfControl control, int value) {
        Debug.Log("HandleSelectedIndexChangedGUISettings value " + value + " selectedGUI = " + selectedGUISetting);

        // Picking the setting already in use brings no prompt; at most the dropdown index is set
        // back to it.
        if (value == this.selectedGUISetting) {
            if (this.guiSettingsDropDown.SelectedIndex != value) {
                this.guiSettingsDropDown.SelectedIndex = value;
            }

            return;
        }

        // The value is only staged here; GUIChangeCallback commits it when the user confirms.
        this.tmpGUISelected = value;

        // The callback receives 0 to cancel or 1 to confirm, and any other value does nothing.
        MainController.persistantGUI.ShowAcceptWindow(new FGUIWindowDelegate(GUIChangeCallback), "WARNING:", "Game will be re-loaded and current game mode will be re-started", false, null);
    }

    private void HandleSelectedIndexChangedQualitySettings(dfControl control, int value) {
        Debug.Log("HandleSelectedIndexChangedQualitySettings value " + value + " selectedQuality = " + selectedQuality);

        if (this.selectedQuality == value) {
            if (this.qualitySettingDropDown.SelectedIndex != value) {
                this.qualitySettingDropDown.SelectedIndex = value;
            }

            return;
        }

        this.tmpQualitySelected = value;

        MainController.persistantGUI.ShowAcceptWindow(new FGUIWindowDelegate(QualityChangeCallback), "WARNING:", "Game will be re-loaded and current game mode will be re-started", false, null);
    }

    private void HandleSelectedIndexChangedResolutionMultiplier(dfControl control, int value) {
        if (this.selectedResolution == value) {
            if (this.resolutionMultiplierDropDown.SelectedIndex != value) {
                this.resolutionMultiplierDropDown.SelectedIndex = value;
            }

            return;
        }

        // Unlike the other two dropdowns, this applies at once, with no confirmation and no scene
        // reload.
        this.selectedResolution = value;

        if (deviceSetupInstance != null) {
            deviceSetupInstance.SetCustomResolutionMultiplier(this.selectedResolution);
        }
    }

    private void QualityChangeCallback(int sel) {
        // Case 0 reloads the dropdowns from the device setup, which restores the earlier
        // selection. Case 1 commits the staged device and reloads the scene only when
        // SetWantedDevice returns true.
        switch(sel) {
            case 0:
                this.UpdateValues();
                break;
            case 1:
                this.selectedQuality = this.tmpQualitySelected;

                if (deviceSetupInstance != null && deviceSetupInstance.SetWantedDevice(this.selectedQuality)) {
                    MainController.ReloadScene();
                }

                break;
        }
    }

    private void GUIChangeCallback(int sel) {
        switch (sel) {
            case 0:
                this.UpdateValues();
                break;
            case 1:
                // This works like QualityChangeCallback, but the reload depends on
                // SetWantedGUISetting succeeding.
                this.selectedGUISetting = tmpGUISelected;

                if(this.deviceSetupInstance != null && this.deviceSetupInstance.SetWantedGUISetting(this.selectedGUISetting)) {
                    MainController.ReloadScene();
                }

                break;
        }
    }
}
