/*
 * Animated button that Setup binds to a vehicle addon's input and places under a given root.
 */
using UnityEngine;

public class FGUIButtonTPAddon : FGUIButtonTP
{
	public FVehicleAddonType type;

	public bool inUse;


	public void Setup(FVehicleAddon addon, Vector3 position, Transform root)
	{
		inputId = addon.inputId;
		inUse = true;

		InputSetup();
		transform.position = position;
		gameObject.SetActive(true);
		transform.parent = root;
	}
}
