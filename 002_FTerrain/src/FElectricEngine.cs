using UnityEngine;

/// <summary>
/// Propeller engine powered by the vehicle battery: each physics step it draws energyDrainRate
/// times the throttle, and without charge it gives no thrust.
/// </summary>
public class FElectricEngine : PropellerEngine
{
	public FBattery battery;
	public float energyDrainRate = 1f;
	
	public void BatterySetup(FBattery bat)
	{
		battery = bat;
	}
	
	public override bool HasFuel()
	{
		if(battery == null)
		{
			return true;
		}
		return battery.GetEnergy(energyDrainRate * Mathf.Abs(actualThrottle));
	}
}
