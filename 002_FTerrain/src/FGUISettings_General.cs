/*
 * Connects the general settings widgets (unit system dropdown, weather and battery toggles,
 * field-of-view and ground camera zoom sliders) to the global settings held in MainController.
 * Start subscribes a handler to each widget that is assigned. Each handler maps the widget's value
 * into the setting's own range and writes it through a MainController setter. UpdateStuff works
 * the other way: it pulls the current settings back into the widgets, and it runs whenever the
 * panel becomes visible. The unit system is kept in step both ways, since MainController raises a
 * static event when the unit system changes elsewhere.
 */
using UnityEngine;

public class FGUISettings_General : MonoBehaviour 
{
	public dfControl thisControl;

	public dfDropdown unitSystemDropDown;
    /// <summary>
    /// The order of these entries must follow the GeneralUnitSystem enum, because the dropdown
    /// index is cast straight to and from that enum.
    /// </summary>
    public string[] unitSystems;

	public dfCheckbox alwaysSunnyCheckbox;
	public dfCheckbox coldFusionBatteryCheckbox;

	public dfSlider fpvFov_slider;
	public dfLabel fovDisp_label;

	public dfCheckbox followCameraBank_checkbox;

	/// <summary>
	/// x is the fov reached at slider value 1 (full zoom) and y the fov at slider value 0; x and y
	/// must differ, or the float division in UpdateStuff gives NaN or infinity.
	/// </summary>
	public Vector2 groundCamera_fovRange;
	/// <summary>
	/// x is the start distance at slider value 0 and y the distance at slider value 1; the two ends
	/// must differ for the same reason as the fov range.
	/// </summary>
	public Vector2 groundCamera_fovStartDistRange;

	public dfSlider groundCamera_fovDistanceStart_slider;
	public dfLabel groundCamera_fovDistance_display;
	public dfSlider groundCamera_maxZoom_slider;
	public dfLabel groundCamera_maxZoom_display;

	float groundCameraTotalZoomRange;
	float groundCamera_startDistRange;

	public dfSprite dropdownSprite;

	/// <summary>
	/// Keeps the arrow sprite from being rotated twice when an open or close event repeats without
	/// its opposite.
	/// </summary>
	bool dropdownIsOpen;


	// Use this for initialization
	public void Start () 
	{
        if (thisControl == null)
        {
            thisControl = gameObject.GetComponent<dfControl>();
        }

        if (thisControl != null)
        {
            thisControl.IsVisibleChanged += HandleIsVisibleChanged;
        }

		if (unitSystemDropDown != null)
		{
			unitSystemDropDown.SelectedIndexChanged += UnitSystemChanged;
			unitSystemDropDown.DropdownOpen += DropdownOpen;
			unitSystemDropDown.DropdownClose += DropdownClose;

            // Items is filled before SelectedIndex is set, so the index points at an existing
            // entry.
            unitSystemDropDown.Items = unitSystems;

            int ff = (int)MainController.wantedGeneralUnitSystem;
			unitSystemDropDown.SelectedIndex = ff;
		}

		if (alwaysSunnyCheckbox != null)
		{
			alwaysSunnyCheckbox.CheckChanged += SunnyModeCheckbox;
		}
		
		if (coldFusionBatteryCheckbox != null)
		{
			coldFusionBatteryCheckbox.CheckChanged += ColdFusionModeCheckbox;
		}
		
		if (fpvFov_slider != null)
		{
			fpvFov_slider.ValueChanged += HandleValueChanged_FpvFOVSlider;
		}
		
		if (followCameraBank_checkbox != null)
		{
			followCameraBank_checkbox.CheckChanged += HandleCheckChanged_CameraBankMode;
		}

		if (groundCamera_fovDistanceStart_slider != null)
		{
			groundCamera_fovDistanceStart_slider.ValueChanged += HandleValueChanged_fovDistanceStart_slider;
		}
		if (groundCamera_maxZoom_slider != null)
		{
			groundCamera_maxZoom_slider.ValueChanged += HandleValueChanged_maxZoom_slider;
		}

		// This is a static event, so the subscription outlives the panel unless OnDestroy removes
		// it.
		MainController.onUserGeneralUnitSystemChanged += MainController_UnitSystemChanged;
	}
	
	/// <summary>
	/// Example with fov range (20, 60) and value 0.75: sliderVl is 0.25 and fov is 20 + 0.25 × 40 =
	/// 30. The label shows the slider value rounded and scaled by 10, not the fov.
	/// </summary>
	void HandleValueChanged_maxZoom_slider (dfControl control, float value)
	{
		// slider is inverted relative to fov: a higher value means a smaller fov
		float sliderVl = 1f - value;

		// convert slider value to fov
		float fovRange = groundCamera_fovRange.y - groundCamera_fovRange.x;
		float fov = groundCamera_fovRange.x + (sliderVl * fovRange);
		MainController.SetWantedGroundCameraMinFov(fov);

		groundCamera_maxZoom_display.Text = "" + FTools.RoundFloat(value, 1) * 10;
	}
	

	/// <summary>
	/// Example with range (10, 50) and value 0.5: distance is 10 + 0.5 × 40 = 30. The label reads
	/// the distance back from MainController after the set, then converts it to the user's measure
	/// unit.
	/// </summary>
	void HandleValueChanged_fovDistanceStart_slider (dfControl control, float value)
	{
		// convert slider value to distance
		float distRange = groundCamera_fovStartDistRange.y - groundCamera_fovStartDistRange.x;
		float distance = groundCamera_fovStartDistRange.x + (value * distRange);
		MainController.SetWantedGroundCameraMinFovDistance(distance);

		// display
		float ff = FUnitConverter.ConvertMeasureToUser(MainController.groundCameraFovZoomStartDistance, true);
		groundCamera_fovDistance_display.Text = string.Empty + FTools.RoundFloat(ff, 1) + string.Empty + FUnitConverter.GetMeasureTextExtention(MainController.wantedMeasureUnit);
	}
	
	void HandleValueChanged_FpvFOVSlider (dfControl control, float value)
	{
		MainController.SetWantedCameraFOV(value);
		fovDisp_label.Text = "" + FTools.RoundFloat(value, 1) + "°";
	}

	void HandleCheckChanged_CameraBankMode (dfControl control, bool value)
	{
		MainController.SetFollowCameraBankMode(value);
	}

	void HandleIsVisibleChanged (dfControl control, bool value)
	{
		// Hiding the panel is ignored; only showing it refreshes the widgets.
		if (!value) return;
		UpdateStuff();
	}

	public void OnDestroy()
	{
        if (thisControl != null)
        {
            thisControl.IsVisibleChanged -= HandleIsVisibleChanged;
        }

		if (unitSystemDropDown != null)
		{
			unitSystemDropDown.SelectedIndexChanged -= UnitSystemChanged;
			unitSystemDropDown.DropdownOpen -= DropdownOpen;
			unitSystemDropDown.DropdownClose -= DropdownClose;

		}

		if (alwaysSunnyCheckbox != null)
		{
			alwaysSunnyCheckbox.CheckChanged -= SunnyModeCheckbox;
		}
		
		if (coldFusionBatteryCheckbox != null)
		{
			coldFusionBatteryCheckbox.CheckChanged -= ColdFusionModeCheckbox;
		}
		
		if (fpvFov_slider != null)
		{
			fpvFov_slider.ValueChanged -= HandleValueChanged_FpvFOVSlider;
		}
		
		if (followCameraBank_checkbox != null)
		{
			followCameraBank_checkbox.CheckChanged -= HandleCheckChanged_CameraBankMode;
		}

		MainController.onUserGeneralUnitSystemChanged -= MainController_UnitSystemChanged;
	}


	public void MainController_UnitSystemChanged(GeneralUnitSystem us)
    {
        if (unitSystemDropDown != null)
        {
            // Mirrors a change made elsewhere; this relies on the dropdown items following the
            // enum order.
            unitSystemDropDown.SelectedIndex = (int)us;
        }
    }

	public void UnitSystemChanged(dfControl cnt, int id)
	{
        MainController.SetGeneralUnitSystem((GeneralUnitSystem)id);
	}

	public void UpdateStuff()
	{
		if (alwaysSunnyCheckbox != null)
		{
			alwaysSunnyCheckbox.IsChecked = MainController.alwaysSunnyMode;
		}
		
		if (coldFusionBatteryCheckbox != null)
		{
			coldFusionBatteryCheckbox.IsChecked = MainController.coldFusionMode;
		}
		
		if (fpvFov_slider != null)
		{
			fpvFov_slider.Value = MainController.fpvCameraFov;
			if (fovDisp_label != null)
			{
				fovDisp_label.Text = "" + FTools.RoundFloat(MainController.fpvCameraFov, 1) + "°";
			}
		}
		
		if (followCameraBank_checkbox != null)
		{
			followCameraBank_checkbox.IsChecked = MainController.followCameraBankMode;
		}


		if (groundCamera_maxZoom_slider != null)
		{
			// The range is cached in a field each time, so changes to the inspector range are
			// picked up on the next refresh.
			groundCameraTotalZoomRange = groundCamera_fovRange.y - groundCamera_fovRange.x;
			
			// Inverse of the maxZoom handler: with a fov of 30 and range (20, 60), the value is 1
			// − 10/40 = 0.75.
			groundCamera_maxZoom_slider.Value = 1 - (MainController.groundCameraMinFov - groundCamera_fovRange.x) / groundCameraTotalZoomRange;
			groundCamera_maxZoom_display.Text = "" +  FTools.RoundFloat(groundCamera_maxZoom_slider.Value, 1) * 10;
		}
		if (groundCamera_fovDistanceStart_slider != null)
		{
			groundCamera_startDistRange = groundCamera_fovStartDistRange.y - groundCamera_fovStartDistRange.x;
			
			// Inverse of the start-distance handler: with a distance of 30 and range (10, 50), the
			// value is 20/40 = 0.5.
			groundCamera_fovDistanceStart_slider.Value = (MainController.groundCameraFovZoomStartDistance - groundCamera_fovStartDistRange.x) / groundCamera_startDistRange;
			
			float ff = FUnitConverter.ConvertMeasureToUser(MainController.groundCameraFovZoomStartDistance, true);
			groundCamera_fovDistance_display.Text = string.Empty + FTools.RoundFloat(ff, 1) +  string.Empty + FUnitConverter.GetMeasureTextExtention(MainController.wantedMeasureUnit);
		}

	}


	void DropdownOpen(dfDropdown dropdown, dfListbox popup, ref bool overridden)
	{
        if (dropdownIsOpen)
        {
            return;
        }

        dropdownIsOpen = true;
        // Flips the arrow so it points the other way while the list is open; DropdownClose undoes
        // this with −180°.
        dropdownSprite.gameObject.transform.Rotate(Vector3.forward, 180f);
    }

	void DropdownClose(dfDropdown dropdown, dfListbox popup, ref bool overridden)
	{
		if (!dropdownIsOpen) return;
		
		dropdownIsOpen = false;
		dropdownSprite.gameObject.transform.Rotate(Vector3.forward, -180f);
	}


    void SunnyModeCheckbox(dfControl cnt, bool st)
    {
        MainController.SetAlwaysSunnyMode(st);
    }


    void ColdFusionModeCheckbox(dfControl cnt, bool st)
    {
        // The global setting is always stored. It is pushed into the running game mode only when
        // one exists and that mode allows cold fusion.
        MainController.SetColdFusionMode(st);

        if (GameController.gameMode != null && GameController.gameMode.allowColdFusionMode)
        {
            GameController.gameMode.ApplyColdFusionMode(st);
        }
    }
}
