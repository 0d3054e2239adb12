/*
 * Drives the scenario settings panel. It has wind strength and direction sliders, a time-of-day
 * dropdown, and a shared game mode selection panel that it embeds. ShowPanel calls Setup, which
 * takes the game mode panel from persistantGUI, reparents it here, adds it to subPanels, and
 * enables or grays the sub panels according to MainController.scenarioSettings. ReadValues fills
 * the widgets from WeatherController and DaytimeLightmapsStreamer. It runs either on ShowPanel or
 * when the control becomes visible, depending on readOnShow. Both sliders work in percent (0–100),
 * and the handlers scale that into wind speed and degrees.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class FGUISettings_Scenario : FGUIBasePanel 
{
	public dfPanel windDirectionNeedle;
	public dfSlider windStrengthSlider;
	public dfSlider windDirectionSlider;
	public dfLabel windStrengthDisplay;
	public dfLabel windDirectionDisplay;

	public dfDropdown timeOfDayDropDown;

	public FGUIGeneralSubPanel timeOfDayPanel;
	public FGUIGeneralSubPanel windSettingsPanel;
	public FGUIGeneralSubPanel startLocationPanel;

	public dfControl controller;
	
	public Vector3 gameModeSelectPanelPosition = Vector2.zero;
	/// <summary>
	/// Height given to the embedded game mode panel when Setup shows it.
	/// </summary>
	public float gameModeSelectPanelSizeHeight = 270f;
	
	/// <summary>
	/// When true, ReadValues runs from ShowPanel; when false, it runs from VisibleChange as the
	/// control becomes visible.
	/// </summary>
	public bool readOnShow;

	/// <summary>
	/// Guards against subscribing the handlers twice, or removing handlers that were never added.
	/// </summary>
	private bool eventsRegistered;
    string unitTxt = string.Empty;

	/// <summary>
	/// Index of the current daytime within daytimeNames, or −1 when no name matches.
	/// </summary>
	int sDaytime;
	
	/// <summary>
	/// availableTimeSpans and daytimeNames share their order with the dropdown items, so a dropdown
	/// index selects the matching span in TimeOfDaySelectionChange.
	/// </summary>
	List<DaytimeSpan> availableTimeSpans;
	List<string> daytimeNames;
	
	GameObject gameModeSelectGO;
	dfControl dfGameModeSelect;
	FGUIGeneralSubPanel gameModeSelect;
	
	Vector3 tmpEul;

	private void RegisterEvents()
	{
		// Every control below must be assigned; nothing here checks for null.
		if (eventsRegistered) return;

		controller.IsVisibleChanged += VisibleChange;
		windStrengthSlider.ValueChanged += SetWindStrength;
		windDirectionSlider.ValueChanged += SetWindDirection;

		timeOfDayDropDown.SelectedIndexChanged += TimeOfDaySelectionChange;

		eventsRegistered = true;
	}


	private void DeRegisterEvents()
	{
		if (!eventsRegistered) return;
		
		controller.IsVisibleChanged -= VisibleChange;
		windStrengthSlider.ValueChanged -= SetWindStrength;
		windDirectionSlider.ValueChanged -= SetWindDirection;

		timeOfDayDropDown.SelectedIndexChanged -= TimeOfDaySelectionChange;

		eventsRegistered = false;
	}
	

	public void Setup()
	{
		if (gameModeSelectGO == null)
		{
			// The panel is fetched once and cached, so later Setup calls reuse the same object.
			gameModeSelectGO = MainController.persistantGUI.GetGameModeSelectPanel();
		}
		
		if (gameModeSelectGO != null)
		{
			gameModeSelect = gameModeSelectGO.GetComponent<FGUIGeneralSubPanel>();
			if (dfGameModeSelect == null)
			{
				dfGameModeSelect = gameModeSelectGO.GetComponent<dfControl>();
			}
			
			// The Contains check means that calling Setup on every show adds the game mode panel
			// to the copied list only once.
			List<FGUIGeneralSubPanel> ll = subPanels.ToList();

			if (ll != null)
			{
				// add game mode panel to it
				if (!ll.Contains(gameModeSelect))
				{
					ll.Add(gameModeSelect);
				}
			}

			subPanels = ll.ToArray();

			// Activate game mode panel
			gameModeSelectGO.transform.parent = transform;
			
			dfGameModeSelect.ZOrder = 0;
			// The panel is placed at the origin of this panel, five units narrower than this
			// panel's width and gameModeSelectPanelSizeHeight tall; ZOrder 0 is set before this.
			gameModeSelect.ShowPanelRaw(Vector2.zero, new Vector2(dfControl.Size.x - 5, gameModeSelectPanelSizeHeight));
		}
		else
		{
			Debug.LogError("MainController.persistantGUI.GetVehicleSelectPanel return NULL");
		}

		if (timeOfDayPanel != null)
		{
			if (MainController.scenarioSettings.allowDaytimeChange) 
			{
				timeOfDayPanel.disabled = false;
				timeOfDayPanel.DeGrayOut();
			}
			else
			{
				timeOfDayPanel.GrayOut();
				timeOfDayPanel.disabled = true;
			}
		}
		
		if (windSettingsPanel != null)
		{
			if (MainController.scenarioSettings.allowWeatherChange) 
			{
				windSettingsPanel.disabled = false;
				windSettingsPanel.DeGrayOut();
			}
			else
			{
				windSettingsPanel.disabled = true;
				windSettingsPanel.GrayOut();
			}
		}

		if (startLocationPanel != null)
		{
			// The start location panel is hidden entirely rather than grayed out.
			startLocationPanel.gameObject.SetActive(MainController.scenarioSettings.allowVehicleHomeChange);
		}
	}


	public override void ShowPanel() 
	{
		base.ShowPanel();

		Setup();

		if (readOnShow)
		{
			ReadValues();
		}
		
	}


	public override void Start()
	{
		base.Start();
		
		RegisterEvents();
	}
	
	public void OnDestroy()
	{
		DeRegisterEvents();
	}


	public void VisibleChange(dfControl cnt, bool st)
	{
		if (st)
		{
			if (!readOnShow)
			{
				ReadValues();
			}
		}
	}



	public void ReadValues()
	{
		Debug.Log("FSCenarioSettings ReadValues()");

        if (WeatherController._instance == null)
        {
            Debug.LogWarning("WeatherController instance is NULL");
        } 
        else
        {
            // Example with a 5 m/s wind and a 20 m/s maximum: strength is 25. A 90° direction
            // gives 90/360 × 100 = 25.
            windStrengthSlider.Value = (WeatherController._instance.windSpeed_ms / WeatherController._instance.maxWindSpeedMs) * 100f;
            windDirectionSlider.Value = (WeatherController._instance.windSettings.windDirection / 360f) * 100f; 

            // This text is always in kph, while SetWindStrength later shows the user's chosen
            // speed unit.
            windStrengthDisplay.Text = string.Format("{0:0.00}",  FUnitConverter.ConvertSpeedToKPH(WeatherController._instance.windSpeed_ms)) + " kph";
            windDirectionDisplay.Text = string.Format("{0:0.00}", WeatherController._instance.windSettings.windDirection) + " °";
        }

        if (DaytimeLightmapsStreamer.instance == null)
        {
            Debug.LogWarning("DaytimeLightmapsStreamer instance is NULL");
        } else
        {
			// The lists are rebuilt on every read, so a changed daytime list replaces the old
			// dropdown items.
			availableTimeSpans = new List<DaytimeSpan>();
			daytimeNames = new List<string>();
			
			DaytimeLightmapsStreamer.instance.GetDaytimeListCopy(availableTimeSpans);
			
			for (int i=0; i<availableTimeSpans.Count; i++)
			{
				daytimeNames.Add(availableTimeSpans[i].name);
				Debug.Log("FGUIScenarioSettings daytimeNames[" + i + "] = " + daytimeNames[i], this);
			}

			timeOfDayDropDown.Items = daytimeNames.ToArray();

			if (DaytimeLightmapsStreamer.instance.CurrentDaytimeSpan != null)
			{
				sDaytime = -1;
				for (int i=0; i<daytimeNames.Count; i++)
				{
					// With duplicate names the last match wins; with no match the dropdown keeps
					// its previous selection.
					if (daytimeNames[i] == DaytimeLightmapsStreamer.instance.CurrentDaytimeSpan.name)
					{
						sDaytime = i;
					}
				}

                if (sDaytime != -1)
                {
				    timeOfDayDropDown.SelectedIndex = sDaytime;
                }
			}
		}
	}
	
	public void TimeOfDaySelectionChange(dfControl cnt, int id)
	{
		// An id past the end of the list is ignored.
		if (id < availableTimeSpans.Count)
		{
			FDaytime.SetTimeOfDay(availableTimeSpans[id].BeginTime);
		}
	}

	public void SetWindStrength(dfControl cnt, float vl)
	{
		// Example: a slider value of 50 sets the wind to half of maxWindSpeedMs.
		WeatherController.SetWindSpeed(vl / 100f * WeatherController._instance.maxWindSpeedMs);

        // A unit not listed here keeps the suffix from the previous call.
        switch (MainController.wantedSpeedUnit)
        {
            case SpeedUnits.kph:
                unitTxt = "kph";
                break;
            case SpeedUnits.mph:
                unitTxt = "mph";
                break;
            case SpeedUnits.knots:
                unitTxt = "Kn";
                break;
            case SpeedUnits.ms:
                unitTxt = "ms";
                break;
        }

        windStrengthDisplay.Text = string.Format("{0:0.00}", FUnitConverter.ConvertSpeedToUser (WeatherController._instance.windSpeed)) + unitTxt;
		
		if (windDirectionNeedle != null)
		{
			// Opacity follows strength but never drops below 0.1, so a slider value of 5 still
			// gives 0.1 and the needle stays faintly visible.
			windDirectionNeedle.Opacity = Mathf.Clamp((vl / 100f), 0.1f, 1f);
		}
	}

	public void SetWindDirection(dfControl cnt, float vl)
	{
		// Example: a slider value of 25 gives 90°. SetupWind is called after the write so the new
		// direction is applied.
		WeatherController._instance.windSettings.windDirection = (vl / 100f) * 360f;
		WeatherController._instance.SetupWind();
		windDirectionDisplay.Text = string.Format("{0:0.00}", WeatherController._instance.windSettings.windDirection) + " °";
			
		if (windDirectionNeedle != null)
		{
			// localEulerAngles returns a copy, so z is changed on that copy and the whole vector
			// is written back.
			tmpEul = windDirectionNeedle.transform.localEulerAngles;
			tmpEul.z = -WeatherController._instance.windSettings.windDirection;
			windDirectionNeedle.transform.localEulerAngles = tmpEul;
		}
	}
}
