using System;
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Scenario (map) settings. used to change map options for game like GameMode
/// //
/// Скриптовый контейнер для настроек карты (альтернатива отсутствующему источнику данных типа JSON или XML)
/// //
/// </summary>
[Serializable]
public class FScenarioSettings
{

	// allow or disable any settings customization (vehicles, map options, player, etc...)
	public bool
		allowCustomSettings;
	// allow player to choose daytime (forexample simple Day or night settings)
	public bool
		allowDaytimeChange = true;
	// allow custom weather settings
	public bool
		allowWeatherChange = true;
	// allow vehicle buying after the respawn // X Also! Only if custom settings are enabled. If IsCustomSettings = false, then this value is always false!
	public bool
		allowVehicleSwitch = true;
	// allow vehicleSetups switch / weapon choice.... // X Also! Only if custom settings are enabled. If IsCustomSettings = false, then this value is always false!
	public bool
		allowVehicleSetup = true;

	// if does not allow - there will be one option - default
	public bool
		allowVehicleHomeChange;
	public bool
		requiresReloadOnVehicleChange = true; 

	// minimal difficulty level on which settings are legal
	public int minDifficultyLevel;
	// weather settings. if you want to preset wind settings. Don't use if manual settings are off for players!
	public WeatherController.WindSettings weatherSettings;
	// keyword for daytime. if you want to hold daytime. Also can use advanced daytime
	public string dayTime;
	// keyword list for daytime
	public string[] availableDayTimes;
	// if you need specific settings for daytime
	public FDaytimeInfo advancedDayTime;

	public string startingHeliPad;

	// define if player cannot change time of the day while playing.
	public bool
		disableTimePause;


	public FGeneralSetup gameModeSetup;

	public void ApplyDaytime()
	{
		// always check this object exists!
		if(!string.IsNullOrEmpty(dayTime) && DaytimeLightmapsStreamer.instance != null)
		{
			var available = new List<DaytimeSpan>();
			DaytimeLightmapsStreamer.instance.GetDaytimeListCopy(available);

			// No break, so with duplicate names the last match sets the time.
			for(int x = 0; x < available.Count;x++)
				if(available[x].name == dayTime)
				{
					FDaytime.SetTimeOfDay(available[x].BeginTime);
				}
		}
		else if(advancedDayTime != null)
		{
			advancedDayTime.Apply();
		}
	}

	public void ApplyWeatherSettings()
	{
		WeatherController.SetWind(weatherSettings);
	}

	/// <summary>
	/// A new scenario gets two game mode options: max players (6, range 2 to 6) and disallowing AI
	/// players.
	/// </summary>
	public FScenarioSettings()
	{
		this.allowDaytimeChange = true;
		this.allowWeatherChange = true;
		gameModeSetup = new FGeneralSetup()
		{
			m_keys = new FGeneralOption[]{
				new FGeneralOption("Max Players", "Max Players",6f,2f,6f),
				new FGeneralOption("Disallow AI Players", "Disallow AI Players", false)}
		};
	}

	/// <summary>
	/// The copy constructor copies each setting into this object; wind, daytime list and advanced
	/// daytime get new objects, not shared ones.
	/// </summary>
	public FScenarioSettings(FScenarioSettings or)
	{
		this.allowCustomSettings = or.allowCustomSettings;
		this.allowDaytimeChange = or.allowDaytimeChange;
		this.allowWeatherChange = or.allowWeatherChange;
		this.allowVehicleSwitch = or.allowVehicleSwitch;
		this.allowVehicleSetup = or.allowVehicleSetup;
		this.allowVehicleHomeChange = or.allowVehicleHomeChange;
		this.minDifficultyLevel = or.minDifficultyLevel;
		// Needs a non-null source: weatherSettings is passed on without a check.
		this.weatherSettings = new WeatherController.WindSettings(or.weatherSettings);
		this.dayTime = or.dayTime;
		if(or.availableDayTimes != null)
		{
			this.availableDayTimes = new string[or.availableDayTimes.Length];
			for(int i = 0; i < this.availableDayTimes.Length; i++)
			{
				// Concatenation with an empty string turns a null entry into an empty string.
				this.availableDayTimes[i] = string.Empty + or.availableDayTimes[i];
			}
		}
		if(or.advancedDayTime != null)
				this.advancedDayTime = new FDaytimeInfo(or.advancedDayTime);
		this.startingHeliPad = or.startingHeliPad;
		this.disableTimePause = or.disableTimePause;

		this.requiresReloadOnVehicleChange = or.requiresReloadOnVehicleChange;
		this.gameModeSetup = or.gameModeSetup;
	}
}
