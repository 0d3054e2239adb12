using System;
using UnityEngine;

/// <summary>
/// Vehicle battery. Servos, electric engines and electric addons draw energy with GetEnergy;
/// charging pads, pickups and resets put it back. In cold-fusion mode it never runs down.
/// onBatteryDepleted fires once each time the charge reaches zero.
/// </summary>
[Serializable]
public class FBattery
{
	public float capacity = 100f;
	public float charge = 100f;
	public float normalizedCharge = 1f;
	public bool coldFusion;
	
	public event Action onBatteryDepleted;
	
	private bool depleted;
	
	/// <summary>
	/// True when the energy could be drawn. An empty battery gives nothing, not even for a zero
	/// request; a request above the charge empties it.
	/// </summary>
	public bool GetEnergy(float amount)
	{
		if(coldFusion)
		{
			return true;
		}
		
		if(charge <= 0f)
		{
			SetCharge(0f);
			return false;
		}
		
		if(amount > charge)
		{
			SetCharge(0f);
			return false;
		}
		
		SetCharge(charge - Mathf.Max(0f, amount));
		return true;
	}
	
	public void Recharge(float amount)
	{
		SetCharge(charge + amount);
	}
	
	public void CompleteRecharge()
	{
		SetCharge(capacity);
	}
	
	private void SetCharge(float value)
	{
		charge = Mathf.Clamp(value, 0f, capacity);
		normalizedCharge = capacity > 0f ? charge / capacity : 0f;
		
		if(charge <= 0f)
		{
			if(!depleted)
			{
				depleted = true;
				if(onBatteryDepleted != null)
				{
					onBatteryDepleted();
				}
			}
		}
		else
		{
			depleted = false;
		}
	}
}
