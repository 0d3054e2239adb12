/*
 * Addon whose Action override is empty, which drops the base GUI refresh after each input or
 * toggle.
 */
using UnityEngine;

public class FVehicleAddonPointer : FVehicleAddon {

	
	public FCameraTarget[] cameraTargets;
	
	
	public override void MainSetup (FVehicleAddonController cnt, FVehicleAddonBay holder)
	{
		base.MainSetup (cnt, holder);
		
		
	}
	
	public override void Action ()
	{
		
	}
	
	
	
	
}
