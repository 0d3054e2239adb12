using System;

/// <summary>
/// One entry of an FGeneralSetup (game mode options in FScenarioSettings.gameModeSetup): a key, a
/// display name and a number with its range, or a yes/no flag.
/// </summary>
[Serializable]
public class FGeneralOption
{
	public enum OptionType { Number, Flag }

	public string key;
	public string name;
	public OptionType type;
	public float value;
	public float minValue;
	public float maxValue;
	public bool flag;

	public FGeneralOption(string key, string name, float value, float minValue, float maxValue)
	{
		this.key = key;
		this.name = name;
		this.type = OptionType.Number;
		this.value = value;
		this.minValue = minValue;
		this.maxValue = maxValue;
	}

	public FGeneralOption(string key, string name, bool flag)
	{
		this.key = key;
		this.name = name;
		this.type = OptionType.Flag;
		this.flag = flag;
	}
}
