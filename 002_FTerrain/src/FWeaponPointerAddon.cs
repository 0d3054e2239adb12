/*
 * Lets a vehicle addon drive the pointer: Awake hooks Setup and Toggle to addon events, and
 * OnDestroy unhooks them.
 */
using UnityEngine;

public class FWeaponPointerAddon : FWeaponPointer
{
	public FVehicleAddon addon;
	
	protected override void Awake ()
	{
		base.Awake();

		if (addon != null)
		{
			addon.onPointerSetup += Setup;
			addon.onPointerToggle += Toggle;
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy();

		if (addon!= null)
		{
			addon.onPointerSetup -= Setup;
			addon.onPointerToggle -= Toggle;
		}
	}

}
