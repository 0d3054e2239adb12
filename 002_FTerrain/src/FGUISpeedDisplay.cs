/*
 * Shows the player's ground or air speed in the user's chosen unit. The mode is stored in player
 * prefs under "Sp_dis": 0 means ground, 1 means air. It is read on Start and again whenever
 * account data loads. The unit label follows MainController's speed-unit event. Callers feed both
 * speeds every update, and only the one matching the current mode reaches the text.
 */
using UnityEngine;

public class FGUISpeedDisplay : MonoBehaviour {

    public dfControl control;

    public TextMesh timeDisplay_tm;
    public dfLabel speedUnitDisplay;

    public FUISpeedDisplayType speedType;

    public dfLabel infoLabel;

    private void Start() {
        RegisterEvents();

        // The unit event fires only on change, so the current unit is applied once here.
        HandleonUserSpeedUnitChanged(MainController.wantedSpeedUnit);

        ReadPref();
    }

    private void OnDestroy() {
        DeRegisterEvents();
    }

    private void RegisterEvents() {
        MainController.onUserSpeedUnitChanged += HandleonUserSpeedUnitChanged;

        // Account data can bring different stored prefs, so the mode is re-read when it arrives.
        FAccountsManager.onAccountDataLoaded += HandleonAccountDataLoaded;
    }



    void DeRegisterEvents() {
        MainController.onUserSpeedUnitChanged -= HandleonUserSpeedUnitChanged;

        FAccountsManager.onAccountDataLoaded -= HandleonAccountDataLoaded;
    }

    private void HandleonAccountDataLoaded() {
        ReadPref();
    }

    private void ReadPref() {
        // Values other than 0 and 1 leave speedType as set in the inspector.
        int tm = FPlayerPrefs.GetInt("Sp_dis", true);
        if (tm == 0) {
            speedType = FUISpeedDisplayType.GroundSpeed;
        } else if (tm == 1) {
            speedType = FUISpeedDisplayType.AirSpeed;
        }
    }

    private void HandleonUserSpeedUnitChanged(SpeedUnits obj) {
        switch (obj) {
            case SpeedUnits.kph:
                speedUnitDisplay.Text = "KPH";
                break;
            case SpeedUnits.knots:
                speedUnitDisplay.Text = "KN";
                break;
            case SpeedUnits.mph:
                speedUnitDisplay.Text = "MPH";
                break;
            case SpeedUnits.ms:
                speedUnitDisplay.Text = "MS";
                break;
            // Any other unit leaves the previous label text.
            default:
                break;
        }
    }

    /// <summary>
    /// Flips between the two modes, briefly names the new mode in infoLabel and stores the choice
    /// so it survives reloads.
    /// </summary>
    public void SwitchMode() {
        if (speedType == FUISpeedDisplayType.AirSpeed) {
            if (infoLabel != null) {
                // Cancelling first restarts the 3-second hide timer on rapid switches, so an
                // earlier pending hide can't cut the new message short.
                CancelInvoke("HideInfoLabel");
                infoLabel.IsVisible = true;
                infoLabel.Text = "Ground";
                Invoke("HideInfoLabel", 3f);
            }

            speedType = FUISpeedDisplayType.GroundSpeed;

            FPlayerPrefs.SetInt("Sp_dis", 0, true, LorsaVex.GameDatumMergeCondition.Always);
        } else if (speedType == FUISpeedDisplayType.GroundSpeed) {
            if (infoLabel != null) {
                CancelInvoke("HideInfoLabel");
                infoLabel.IsVisible = true;
                infoLabel.Text = "Air";
                Invoke("HideInfoLabel", 3f);
            }

            speedType = FUISpeedDisplayType.AirSpeed;

            FPlayerPrefs.SetInt("Sp_dis", 1, true, LorsaVex.GameDatumMergeCondition.Always);
        }
    }

    public void HideInfoLabel() {
        if (infoLabel != null) {
            infoLabel.IsVisible = false;
        }
    }

    public void UpdateStatus(float sp) {
        // Writes the converted speed whatever the mode, unlike UpdateSpeed and UpdateAirspeed.
        timeDisplay_tm.text = string.Empty + FTools.RoundFloat(FUnitConverter.ConvertSpeedToUser(sp), 1);
    }

    public void UpdateSpeed(float sp) {
        // Ignored in air mode, so both feeds can be called every update without overwriting each
        // other.
        if (speedType == FUISpeedDisplayType.GroundSpeed) {
            timeDisplay_tm.text = string.Empty + FTools.RoundFloat(FUnitConverter.ConvertSpeedToUser(sp), 1);
        }
    }

    public void UpdateAirspeed(float sp) {
        if (speedType == FUISpeedDisplayType.AirSpeed) {
            timeDisplay_tm.text = string.Empty + FTools.RoundFloat(FUnitConverter.ConvertSpeedToUser(sp), 1);
        }
    }

    public enum FUISpeedDisplayType
    {
        GroundSpeed,
        AirSpeed
    }
}
