using System;
using UnityEngine;

/// <summary>
/// Keyed option set of a level (FScenarioSettings.gameModeSetup), read by the game modes in
/// ParseLevelOptions. Get leaves the value unchanged and returns false when the key is not there.
/// </summary>
[Serializable]
public class FGeneralSetup
{
	public FGeneralOption[] m_keys;

	FGeneralOption GetOption(string key)
	{
		if(m_keys != null)
		{
			for(int i = 0; i < m_keys.Length; i++)
			{
				if(m_keys[i] != null && m_keys[i].key == key)
					return m_keys[i];
			}
		}
		return null;
	}

	public bool Get(string key, ref float value)
	{
		FGeneralOption op = GetOption(key);
		if(op == null) return false;

		value = op.type == FGeneralOption.OptionType.Flag ? (op.flag ? 1f : 0f) : op.value;
		return true;
	}

	public bool Get(string key, ref int value)
	{
		float vl = value;
		if(!Get(key, ref vl)) return false;

		value = Mathf.RoundToInt(vl);
		return true;
	}

	public bool Get(string key, ref bool value)
	{
		FGeneralOption op = GetOption(key);
		if(op == null) return false;

		value = op.type == FGeneralOption.OptionType.Flag ? op.flag : op.value != 0f;
		return true;
	}
}
