using UnityEngine;

/// <summary>
/// An addon that draws battery energy every frame while it is on. When the battery cannot supply
/// the energy, the addon turns itself off.
/// </summary>
public class FVehicleAddonElectric : FVehicleAddon {

	
	public bool drainBattery = true;
	public float energyDrainRate = 1f;
	public FBattery battery;
	
	protected virtual void Update(){
		
		// energyDrainRate is the drain per second, scaled by the frame time each frame.
		// The battery is assigned in MainSetup, so Update must not run before MainSetup.
		if(actualStatus && drainBattery && ! battery.GetEnergy(energyDrainRate * Time.deltaTime)){
			actualStatus = false;
			Action();
		}
	}
	
	public override void MainSetup(FVehicleAddonController cnt, FVehicleAddonBay holder){
		
		base.MainSetup(cnt, holder);
		
		battery = controller.battery;
	}
}
